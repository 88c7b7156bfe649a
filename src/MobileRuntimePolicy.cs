/*
 * On Android and iOS only, creates one persistent component that applies the stored keep-awake
 * choice to the screen timeout. From Update, it trims idle icon caches of both started games and
 * unloads unused assets. Low-memory events and RequestCleanup only set flags. The work runs on a
 * later frame, never during a map load or while an earlier unload is still running.
 */
using UnityEngine;

/// <summary>Mobile-only volatile memory/screen policy. It never changes PC behavior or gameplay values.</summary>
public sealed class MobileRuntimePolicy : MonoBehaviour
{
    private const string AwakeKey = "mobile.keepScreenAwake";
    private static MobileRuntimePolicy instance;
    private bool memoryWarning, cleanupRequested;
    private float nextCheck, nextUnload;
    private AsyncOperation unloading;

    /// <summary>
    /// Does nothing before Initialize has created the instance, so early requests are dropped.
    /// </summary>
    public static void RequestCleanup() { if (instance != null) instance.cleanupRequested = true; }

    /// <summary>
    /// Defaults to on when no value has been stored.
    /// </summary>
    public static bool KeepScreenAwake { get { return ReleaseCacheStore.GetInt(AwakeKey, 1) != 0; } }

    public static void Initialize()
    {
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) return;
        if (instance == null)
        {
            GameObject o = new GameObject("Mobile runtime policy"); DontDestroyOnLoad(o);
            instance = o.AddComponent<MobileRuntimePolicy>();
        }
        ApplyScreenPolicy();
    }

    public static void ToggleScreenAwake()
    {
        ReleaseCacheStore.SetInt(AwakeKey, KeepScreenAwake ? 0 : 1); ReleaseCacheStore.Save(); ApplyScreenPolicy();
    }

    private static void ApplyScreenPolicy()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            Screen.sleepTimeout = KeepScreenAwake ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }

    private void OnEnable() { Application.lowMemory += LowMemory; }
    private void OnDisable() { Application.lowMemory -= LowMemory; }
    private void LowMemory() { memoryWarning = true; }

    private void OnApplicationPause(bool paused) { if (!paused) ApplyScreenPolicy(); }

    private void Update()
    {
        if (unloading != null && !unloading.isDone) return;
        // Runs at most every 15 s unless a low-memory warning is pending.
        if (!memoryWarning && Time.realtimeSinceStartup < nextCheck) return;
        // The warning flag stays set during map loads, so the cleanup runs once loading ends.
        if ((Game1.Main.started && Game1.Char.isLoadingMap) || (Game2.Main.started && Game2.Char.isLoadingMap)) return;
        bool warning = memoryWarning; memoryWarning = false;
        nextCheck = Time.realtimeSinceStartup + 15f;
        // After a warning, icons idle for 15 s are trimmed instead of 120 s.
        float maximumIdle = warning ? 15f : 120f;
        int released = (Game1.Main.started ? Game1.SmallImage.TrimMobileIconCache(maximumIdle) : 0)
            + (Game2.Main.started ? Game2.SmallImage.TrimMobileIconCache(maximumIdle) : 0);
        // A warning unloads at once. Otherwise an unload needs a request or released icons, and at
        // most one runs per 120 s.
        if (warning || ((cleanupRequested || released > 0) && Time.realtimeSinceStartup >= nextUnload))
        {
            cleanupRequested = false;
            unloading = Resources.UnloadUnusedAssets(); nextUnload = Time.realtimeSinceStartup + 120f;
            Debug.Log("[Mobile memory] Released idle icon references=" + released + ", lowMemory=" + warning);
        }
    }
}
