using System;
using UnityEngine;

/// <summary>Mobile-only weather presentation policy.</summary>
public static class MobileWeatherPolicy
{
    public static bool Enabled
    {
        // The value -1 means not read yet. The setting is read from the store once and defaults to
        // on.
        get { if (enabled < 0) enabled = ReleaseCacheStore.GetInt("mobile.weather", 1); return enabled != 0; }
    }
    public static void Toggle()
    {
        enabled = Enabled ? 0 : 1; ReleaseCacheStore.SetInt("mobile.weather", enabled); ReleaseCacheStore.Save();
    }
    /// <summary>Caps the particle count per weather type on mobile.</summary>
    public static int ParticleLimit(bool pc, int type, int requested)
    {
        // PC values pass through unchanged. On mobile, types 0, 11 and 12 are capped at 12
        // particles and all other types at 6. For example, 40 requested for type 3 gives 6.
        return pc ? requested : Math.Min(requested, (type == 0 || type == 12 || type == 11) ? 12 : 6);
    }
    public static int FrameHeight(int sheetHeight, int type)
    {
        // Types 11 and 15 have 3 rows per sheet and the others have 4. The result is never below
        // 1.
        return Math.Max(1, sheetHeight / ((type == 11 || type == 15) ? 3 : 4));
    }
    /// <summary>True when weather is off or the foreground covers more than an eighth of the screen.</summary>
    public static bool SkipForeground(int width, int height, int screenWidth, int screenHeight)
    {
        // Uses long so large screens cannot overflow. On a 1920x1080 screen the limit is 259200
        // pixels.
        return !Enabled || (long)width * height > (long)screenWidth * screenHeight / 8L;
    }
    private static int enabled = -1;
}
