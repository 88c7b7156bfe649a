using UnityEngine;

// Decides the mobile UI density: a forced value or the player's stored choice
// wins; otherwise x2 on small screens, x3 up to about 2 megapixels, x4 above.
public static class IosZoomProfile
{
    const string PreferenceKey = "mobileZoomProfile";

    /// <summary>
    /// Zero is neither 3 nor 4, so Resolve falls through to the stored preference.
    /// </summary>
    public static int ForcedZoom { get { return 0; } }

    public static int Resolve(int width, int height, int forced)
    {
        if (forced == 3 || forced == 4) return forced;
        // Explicit player choice survives restarts. Automatic selection:
        // x2 below 691200 pixels, x3 below 2073600 pixels, x4 otherwise.
        int preferred = PreferredZoom;
        if (preferred == 3 || preferred == 4) return preferred;
        // long keeps large width × height products from overflowing.
        long pixels = (long)width * height;
        // 1280x720 = 921600 gives x3; 1920x1080 = 2073600 gives x4.
        return pixels >= 2073600L ? 4 : pixels >= 691200L ? 3 : 2;
    }

    public static int PreferredZoom
    {
        get
        {
            int mode = ReleaseCacheStore.GetInt(PreferenceKey, 0);
            // Any other stored value reads as Auto.
            return mode == 3 || mode == 4 ? mode : 0;
        }
    }

    public static string PreferenceLabel
    {
        get { return "Mật độ UI: " + (PreferredZoom == 0 ? "Auto" : "x" + PreferredZoom); }
    }

    public static int CyclePreference()
    {
        // Cycles Auto → 3 → 4 → Auto and saves at once.
        int next = PreferredZoom == 0 ? 3 : PreferredZoom == 3 ? 4 : 0;
        ReleaseCacheStore.SetInt(PreferenceKey, next);
        ReleaseCacheStore.Save();
        return next;
    }
}
