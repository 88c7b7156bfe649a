/*
 * Reads bundled artwork from TextAsset resources under murim_release and returns null when it is
 * absent. Keys containing bgItem map to background paths and come back as signed bytes.
 */
using System;
using UnityEngine;

/// <summary>Release artwork bundled as binary resources.</summary>
public static class MurimReleaseAssets
{
    public const string CompatibilityToken = "pc125-murim-assets-v1";
    /// <summary>Loads one bundled release artwork file.</summary>
    public static byte[] Load(string path)
    {
        path = path.TrimStart('/');
        // Resources paths omit the extension, so a trailing .png is dropped.
        if (path.EndsWith(".png", StringComparison.Ordinal)) path = path.Substring(0, path.Length - 4);
        TextAsset asset = Resources.Load<TextAsset>("murim_release/" + path);
        if (asset == null) return null;
        byte[] bytes = asset.bytes; Resources.UnloadAsset(asset); return bytes;
    }
    public static sbyte[] LoadRms(string key)
    {
        int i = key.IndexOf("bgItem", StringComparison.Ordinal);
        // Needs at least one character before bgItem.
        if (i <= 0) return null;
        // Example: key 1bgItem5 loads x1/mapBackGround/5.
        byte[] b = Load("x" + key.Substring(0, i) + "/mapBackGround/" + key.Substring(i + 6));
        if (b == null) return null;
        sbyte[] s = new sbyte[b.Length]; Buffer.BlockCopy(b, 0, s, 0, b.Length); return s;
    }
}
