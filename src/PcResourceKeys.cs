/*
 * Classifies resource keys by prefix and shape alone. Assets are NR_ names, NRmap, NRskill, NRitem
 * followed by one or more digits, music_ names, x1 to x4 followed by more text, and 1 to 4
 * followed by bgItem or ImgByName_.
 */
using System;

/// <summary>
/// Platform-independent release-owned resource identities.  Kept pure so the
/// classification can be checked without Unity.
/// </summary>
public static class PcResourceKeys
{
    public static bool IsAsset(string key)
    {
        if (string.IsNullOrEmpty(key)) return false;
        if (key.StartsWith("NR_", StringComparison.Ordinal) || key == "NRmap" || key == "NRskill") return true;
        if (key.StartsWith("NRitem", StringComparison.Ordinal))
        {
            string digits = key.Substring(6); if (digits.Length == 0) return false;
            foreach (char c in digits) if (c < '0' || c > '9') return false;
            return true;
        }
        if (key.StartsWith("music_", StringComparison.Ordinal)) return true;
        // Example: x2abc matches, while x2 alone is too short.
        if (key.Length > 2 && key[0] == 'x' && key[1] >= '1' && key[1] <= '4') return true;
        return key.Length > 1 && key[0] >= '1' && key[0] <= '4' &&
            (key.Substring(1).StartsWith("bgItem", StringComparison.Ordinal) ||
             key.Substring(1).StartsWith("ImgByName_", StringComparison.Ordinal));
    }
}
