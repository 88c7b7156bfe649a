using System;

/// <summary>Map visibility and transport animation rules.</summary>
public static class MapTravelPolicy
{
    /// <summary>Whether a map NPC is shown for the current task progress.</summary>
    public static bool ShowNpc(int npc, int task, int index)
    {
        if (npc == 6) return false;
        if ((npc == 7 || npc == 8 || npc == 9) && (task < 7 || (task == 7 && index <= 1))) return false;
        if (npc == 16) return task >= 6;
        return true;
    }

    /// <summary>
    /// Half the width scaled by elapsed over duration, multiplied in long so it cannot overflow.
    /// Width 200, elapsed 30 and duration 60 give 50.
    /// </summary>
    public static int TransportOffset(int width, int elapsed, int duration)
    {
        return (int)Math.Min(int.MaxValue, (long)Math.Max(0, width / 2) * Math.Max(0, elapsed) / Math.Max(1, duration));
    }
}
