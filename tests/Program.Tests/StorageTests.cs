/*
 * Checks the storage pieces: the prefixed key store, the per-tab resource cache, the bounded
 * packet queue and the asset loaders. Each test runs in the Sandbox folder, which becomes
 * persistentDataPath, and ReleaseCacheStore's stored file is read again when that path changes.
 * The queue test uses worker tasks with sleeps and two-second timeouts to see when a blocked
 * Enqueue returns.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StorageTests : Sandbox
{
    [Fact]
    public void ReleaseStoreKeepsPrefixedKeysAcrossRestartAndDeletesOnlyItsOwn()
    {
        ReleaseCacheStore.SetString("a", "1");
        ReleaseCacheStore.SetInt("ab", 2);
        PlayerPrefs.SetString("other", "kept");
        ReleaseCacheStore.Save();
        // A new persistent folder and back again forces the stored file to be read anew.
        Application.persistentDataPath = Path.Combine(folder, "elsewhere");
        // Under another folder the key is missing, which shows that the values live in that
        // folder's file.
        Assert.False(ReleaseCacheStore.HasKey("a"));
        Application.persistentDataPath = folder;
        Assert.Equal("1", ReleaseCacheStore.GetString("a"));
        Assert.Equal(2, ReleaseCacheStore.GetInt("ab"));
        // ReleaseCacheStore.Key gives the prefixed PlayerPrefs name that "a" is stored under.
        Assert.True(PlayerPrefs.HasKey(ReleaseCacheStore.Key("a")));
        ReleaseCacheStore.DeleteKey("ab");
        // A deleted key falls back to the given default of 7.
        Assert.Equal(7, ReleaseCacheStore.GetInt("ab", 7));
        ReleaseCacheStore.DeleteAll();
        Assert.False(ReleaseCacheStore.HasKey("a"));
        // DeleteAll removes only the prefixed keys, and the unprefixed "other" stays.
        Assert.Equal("kept", PlayerPrefs.GetString("other"));
    }

    [Fact]
    public void ResourceCacheSavesLoadsAndClearsPerTab()
    {
        sbyte[] data = { -1, 2, -3, 4, 5 };
        ReleaseCacheStore.SetInt("NRitem1Tab1", 1);
        // Offset 1 and length 3 save only the middle of data, giving {2, -3, 4}.
        AndroidResourceCache.Save(TabType.Tab1, "NRitem1", data, 1, 3);
        Assert.Equal(new sbyte[] { 2, -3, 4 }, AndroidResourceCache.Load(TabType.Tab1, "NRitem1"));
        // Saving also removes the matching "NRitem1Tab1" flag from the key store.
        Assert.False(ReleaseCacheStore.HasKey("NRitem1Tab1"));
        Assert.Null(AndroidResourceCache.Load(TabType.Tab2, "NRitem1"));
        Assert.Null(AndroidResourceCache.Load(TabType.Tab1, "not-an-asset"));
        // Offset 10 plus length 5 runs past the 12-byte array and is refused.
        Assert.Throws<InvalidDataException>(() => AndroidResourceCache.Save(TabType.Tab1, "NRitem2", new sbyte[12], 10, 5));
        Assert.Throws<InvalidDataException>(() => AndroidResourceCache.Save(TabType.Tab1, "../x", data, 0, 1));
        AndroidResourceCache.Clear();
        Assert.Null(AndroidResourceCache.Load(TabType.Tab1, "NRitem1"));
    }

    [Fact]
    public async Task PacketQueueWaitsForRoomAndGivesUpWhenCleared()
    {
        MobilePacketQueue<string> queue = new MobilePacketQueue<string>(10);
        // An empty queue takes a 50-byte item even though the limit is 10.
        Assert.True(queue.Enqueue("big", 50, () => true));
        Assert.Equal(50, queue.BufferedBytes);
        Task<bool> waiting = Task.Run(() => queue.Enqueue("next", 5, () => true));
        Thread.Sleep(150);
        // The second Enqueue is still blocked after 150 ms, since 50 bytes are buffered.
        Assert.False(waiting.IsCompleted);
        string value;
        Assert.True(queue.TryDequeue(out value));
        Assert.Equal("big", value);
        // Dequeuing makes room, so the blocked Enqueue finishes within two seconds and returns
        // true.
        Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(2000)));
        Assert.True(await waiting);
        Assert.True(queue.TryDequeue(out value));
        Assert.True(queue.Enqueue("more", 20, () => true));
        Task<bool> blocked = Task.Run(() => queue.Enqueue("last", 20, () => true));
        Thread.Sleep(150);
        queue.Clear();
        Assert.Same(blocked, await Task.WhenAny(blocked, Task.Delay(2000)));
        // Clear wakes the blocked Enqueue, and it returns false instead of adding.
        Assert.False(await blocked);
        // With the callback returning false, the Enqueue returns false.
        Assert.False(queue.Enqueue("gone", 1, () => false));
        Assert.False(queue.TryDequeue(out value));
    }

    [Fact]
    public void ReleaseAssetsAndSnowPartLoadFromResources()
    {
        Assert.NotNull(MurimReleaseAssets.Load("/x4/mainImage/imgNut.png"));
        Assert.Null(MurimReleaseAssets.Load("/x4/none.png"));
        // Without a leading digit, the RMS key loads nothing.
        Assert.Null(MurimReleaseAssets.LoadRms("bgItem5"));
        string saved = Application.dataPath;
        try
        {
            // dataPath is pointed into the sandbox so that the x1 background file written below is
            // the one found, and the finally block restores it.
            Application.dataPath = Path.Combine(folder, "Assets");
            Directory.CreateDirectory(Path.Combine(folder, "Assets/Resources/murim_release/x1/mapBackGround"));
            File.WriteAllBytes(Path.Combine(folder, "Assets/Resources/murim_release/x1/mapBackGround/5.png"), new byte[] { 200, 1 });
            // The byte 200 reads back as the sbyte -56 (200 − 256).
            Assert.Equal(new sbyte[] { -56, 1 }, MurimReleaseAssets.LoadRms("1bgItem5"));
        }
        finally { Application.dataPath = saved; }
        sbyte[] part = SnowPart307.Load("NR_part");
        Assert.NotNull(part);
        part[0] = 9;
        // Each Load returns a fresh array, so writing to an earlier result does not reach later
        // ones.
        Assert.Equal(0, SnowPart307.Load("NR_part")[0]);
        Assert.Null(SnowPart307.Load("NR_map"));
    }
}
