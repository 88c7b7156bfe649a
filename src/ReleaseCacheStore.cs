/*
 * Wraps PlayerPrefs under a fixed prefix. Every key written by SetString or SetInt is recorded in
 * a newline-delimited index string, so DeleteAll can remove them even though PlayerPrefs cannot
 * list its keys.
 */
using UnityEngine;

/// <summary>Prefixed PlayerPrefs storage that keeps an index of the keys it wrote.</summary>
public static class ReleaseCacheStore
{
    private const string Prefix = "murim-mobile125-assets-v1::";
    private const string Index = Prefix + "__keys";
    public static bool HasKey(string key) { return PlayerPrefs.HasKey(Key(key)); }
    public static int GetInt(string key) { return PlayerPrefs.GetInt(Key(key)); }
    public static string GetString(string key, string fallback) { return PlayerPrefs.GetString(Key(key), fallback); }

    public static string Key(string key) { return Prefix + key; }
    private static void Track(string key)
    {
        // Entries are full prefixed keys wrapped in newlines, so Contains matches whole keys only
        // and each key is indexed once.
        string index = PlayerPrefs.GetString(Index); string entry = "\n" + key + "\n";
        if (!index.Contains(entry)) PlayerPrefs.SetString(Index, index + entry);
    }
    public static string GetString(string key) { return PlayerPrefs.GetString(Key(key)); }
    public static void SetString(string key, string value) { string k = Key(key); Track(k); PlayerPrefs.SetString(k, value); }
    public static int GetInt(string key, int fallback) { return PlayerPrefs.GetInt(Key(key), fallback); }
    public static void SetInt(string key, int value) { string k = Key(key); Track(k); PlayerPrefs.SetInt(k, value); }
    /// <summary>
    /// Leaves the key listed in the index, so DeleteAll deletes it again later.
    /// </summary>
    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(Key(key));
    }

    /// <summary>Removes every indexed key and the index itself.</summary>
    public static void DeleteAll()
    {
        // Splitting yields empty strings between entries, and the prefix test skips them.
        foreach (string key in PlayerPrefs.GetString(Index).Split('\n'))
            if (key.StartsWith(Prefix)) PlayerPrefs.DeleteKey(key);
        PlayerPrefs.DeleteKey(Index); PlayerPrefs.Save();
    }
    public static void Save() { PlayerPrefs.Save(); }
}
