/*
 * Picks hotkey labels from one of four fixed tables by platform and layout. It also bounds how
 * many skill slots may be read from the parallel arrays.
 */
using System;

/// <summary>
/// Platform-indexed identity for skill-bar hotkeys.
/// </summary>
public static class SkillBarLayout
{
    public static string Label(bool pc, bool qwerty, int slot)
    {
        string[] labels = pc ? (qwerty ? PcNumbers : PcLegacy) : (qwerty ? TouchLetters : TouchNumbers);
        // Out-of-range slots give an empty label. The PC qwerty table has ten entries; the others
        // have five.
        return slot >= 0 && slot < labels.Length ? labels[slot] : string.Empty;
    }

    /// <summary>The count that can safely be read from the bounded legacy arrays.</summary>
    public static int VisibleSlots(Array skills, int requested, int[] x, int[] y)
    {
        if (skills == null || x == null || y == null || requested <= 0) return 0;
        // Example: requested 8, skills 10, x 5 and y 6 give 5.
        return Math.Min(requested, Math.Min(skills.Length, Math.Min(x.Length, y.Length)));
    }

    private static readonly string[] PcNumbers = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" };
    private static readonly string[] PcLegacy = { "7", "8", "9", "10", "11" };
    private static readonly string[] TouchNumbers = { "7", "8", "9", "1", "3" };
    private static readonly string[] TouchLetters = { "Q", "W", "E", "R", "T" };
}
