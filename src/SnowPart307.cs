/*
 * Serves the NR_part key from the snow307/part resource and caches its bytes after the first load.
 * Other keys or a missing asset give null.
 */
using UnityEngine;

/// <summary>
/// Snow overlay particle data override for the "NR_part" key.
/// </summary>
public static class SnowPart307
{
    private static byte[] part;
    public static sbyte[] Load(string key)
    {
        if (key != "NR_part") return null;
        if (part == null)
        {
            TextAsset asset = Resources.Load<TextAsset>("snow307/part");
            if (asset == null) return null;
            part = asset.bytes; Resources.UnloadAsset(asset);
        }
        // Each call returns a fresh copy, so callers cannot alter the cache.
        sbyte[] copy = new sbyte[part.Length];
        System.Buffer.BlockCopy(part, 0, copy, 0, part.Length);
        return copy;
    }
}
