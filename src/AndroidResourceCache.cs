/*
 * Keeps downloaded resource blobs as one file per tab and key under the persistent data path. Save
 * checks the range, writes a temporary file, swaps it into place and then drops the matching
 * ReleaseCacheStore entry. Load turns a stored file back into signed bytes, or returns null. Clear
 * empties the tab folders.
 */
using System;
using System.IO;
using UnityEngine;

// Persistent storage for server resource blobs under the app's persistent data path.
internal static class AndroidResourceCache
{
    static readonly byte[] CopyBuffer = new byte[64 * 1024];

    static string Root
    {
        get
        {
            return Path.Combine(Application.persistentDataPath,
                "murim-mobile125-assets-v1/downloaded-resources");
        }
    }

    static string GetPath(TabType tab, string key)
    {
        // A key must be a single plain file name, so key "abc" on Tab1 resolves to
        // Root/Tab1/abc.bin.
        if (string.IsNullOrEmpty(key) || key.Length > 180
            || key.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || key.Contains("/") || key.Contains("\\") || key == "." || key == "..")
        {
            throw new InvalidDataException("Invalid resource cache key.");
        }
        return Path.Combine(Root, tab.ToString(), key + ".bin");
    }

    internal static void Save(TabType tab, string key, sbyte[] source, int offset, int count)
    {
        // Comparing offset with Length - count avoids computing offset + count. With a 10-element
        // source, offset 4 and count 6 pass, while count 7 throws.
        if (source == null || offset < 0 || count < 0 || offset > source.Length - count)
        {
            throw new InvalidDataException("Invalid resource packet size.");
        }
        string path = GetPath(tab, key);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string temp = path + ".tmp";
        try
        {
            using (FileStream output = File.Create(temp))
            {
                // BlockCopy moves the sbyte values byte for byte into the byte buffer. A 150 KB
                // payload is written in chunks of 64, 64 and 22 KB.
                while (count > 0)
                {
                    int chunk = Math.Min(count, CopyBuffer.Length);
                    Buffer.BlockCopy(source, offset, CopyBuffer, 0, chunk);
                    output.Write(CopyBuffer, 0, chunk);
                    offset += chunk;
                    count -= chunk;
                }
            }
            // File.Move does not overwrite an existing file.
            File.Delete(path);
            File.Move(temp, path);
            ReleaseCacheStore.DeleteKey(key + tab.ToString());
        }
        finally
        {
            // The temporary file is left behind only when the write or the move fails. It is
            // removed here, and the exception still propagates.
            if (File.Exists(temp)) File.Delete(temp);
        }
    }

    internal static sbyte[] Load(TabType tab, string key)
    {
        if (!PcResourceKeys.IsAsset(key)) return null;
        try
        {
            string path = GetPath(tab, key);
            if (!File.Exists(path)) return null;
            byte[] raw = File.ReadAllBytes(path);
            sbyte[] data = new sbyte[raw.Length];
            Buffer.BlockCopy(raw, 0, data, 0, raw.Length);
            return data;
        }
        catch (IOException ex)
        {
            // No raw server key in diagnostics; exception type is sufficient.
            Debug.LogWarning("[Resource cache] Read failed: " + ex.GetType().Name);
            return null;
        }
    }

    internal static void Clear()
    {
        try
        {
            foreach (TabType tab in new[] { TabType.Tab1, TabType.Tab2 })
            {
                string tabDir = Path.Combine(Root, tab.ToString());
                if (!Directory.Exists(tabDir)) continue;
                // Only files directly inside each tab folder are deleted, and the first
                // IOException ends the whole sweep.
                foreach (string file in Directory.GetFiles(tabDir)) File.Delete(file);
            }
        }
        catch (IOException ex)
        {
            Debug.LogWarning("[Resource cache] Clear failed: " + ex.GetType().Name);
        }
    }
}
