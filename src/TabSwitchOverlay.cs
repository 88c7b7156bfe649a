using UnityEngine;

/// <summary>
/// Screen-space button that switches between the two game tabs. Its position
/// is taken from the active game's screen and scaled by its zoom level.
/// </summary>
public static class TabSwitchOverlay
{
    /// <summary>Rectangle of the given size centered on a point and clamped to the screen.</summary>
    public static Rect ButtonRect(float centerX, float centerY,
        float width, float height, float screenW, float screenH)
    {
        // Max(0, ...) keeps the clamp range valid when the button is larger than the screen,
        // pinning it at 0. A center of 10 with width 40 gives x = 0.
        return new Rect(Mathf.Clamp(centerX - width / 2f, 0f, Mathf.Max(0f, screenW - width)),
            Mathf.Clamp(centerY - height / 2f, 0f, Mathf.Max(0f, screenH - height)), width, height);
    }

    /// <summary>Zoom-scaled button rectangle for the active tab.</summary>
    private static bool GetRect(out Rect rect)
    {
        rect = new Rect();
        if (Management.tab == TabType.Archer)
        {
            if (Game1.GameScr.imgNut == null) return false;
            float z = Game1.mGraphics.zoomLevel;
            // The button sits 20 left of and 17 below the game's center, in game units. It moves
            // down by the keyboard offset when the keyboard is open.
            rect = ButtonRect(Game1.GameScr.xC - 20,
                Game1.GameScr.yC + 17 + Game1.mGraphics.addYWhenOpenKeyBoard,
                Game1.GameScr.imgNut.getWidth(), Game1.GameScr.imgNut.getHeight(),
                Game1.GameCanvas.w, Game1.GameCanvas.h);
            // Converts game units to screen pixels so the rectangle can be compared with the mouse
            // position.
            rect = new Rect(rect.x * z, rect.y * z, rect.width * z, rect.height * z);
        }
        else
        {
            if (Game2.GameScr.imgNut == null) return false;
            float z = Game2.mGraphics.zoomLevel;
            rect = ButtonRect(Game2.GameScr.xC - 20,
                Game2.GameScr.yC + 17 + Game2.mGraphics.addYWhenOpenKeyBoard,
                Game2.GameScr.imgNut.getWidth(), Game2.GameScr.imgNut.getHeight(),
                Game2.GameCanvas.w, Game2.GameCanvas.h);
            rect = new Rect(rect.x * z, rect.y * z, rect.width * z, rect.height * z);
        }
        return true;
    }

    internal static bool IsPressed { get { return captured; } }

    internal static void ClearPointers()
    {
        Game1.GameCanvas.isPointerJustRelease = Game1.GameCanvas.isPointerJustDown =
            Game1.GameCanvas.isPointerDown = Game1.GameCanvas.isPointerClick = false;
        Game2.GameCanvas.isPointerJustRelease = Game2.GameCanvas.isPointerJustDown =
            Game2.GameCanvas.isPointerDown = Game2.GameCanvas.isPointerClick = false;
        if (Game1.GameScr.instance != null)
        {
            Game1.GameScr.instance.lastSingleClick = 0;
            Game1.GameScr.instance.isPointerDowning = false;
        }
        if (Game2.GameScr.instance != null)
        {
            Game2.GameScr.instance.lastSingleClick = 0;
            Game2.GameScr.instance.isPointerDowning = false;
        }
    }

    /// <summary>Returns true when the physical gesture is owned by the overlay.</summary>
    internal static bool HandleInput()
    {
        Rect bounds; bool ready = GetRect(out bounds);
        // Unity's mouse y counts up from the bottom. It is flipped to match the top-left origin
        // that Rect uses.
        Vector2 point = new Vector2(Input.mousePosition.x,
            Screen.height - Input.mousePosition.y);
        int target;
        bool consume = RoutePointer(ready, bounds, point, Input.GetMouseButtonDown(0),
            Input.GetMouseButton(0), Input.GetMouseButtonUp(0), Time.frameCount,
            Management.tab, out target);
        // Clears both games' pointer flags so neither game acts on a gesture the overlay owns.
        if (consume) ClearPointers();
        if (target >= 0) Management.ChangeTab(target);
        return consume;
    }

    private static bool captured;
    private static TabType owner;
    private static int blockedFrame = -1;

    /// <summary>Pointer state machine; sets target to the tab to switch to on a release inside the button.</summary>
    public static bool RoutePointer(bool ready, Rect rect, Vector2 point,
        bool down, bool held, bool up, int frame, TabType active, out int target)
    {
        target = -1;
        // After a capture ends, the rest of that frame and the next one are swallowed, so the
        // release never reaches the game.
        if (frame <= blockedFrame) return true; // block the remainder of release
        // A capture starts only on a press inside a ready button. The tab that was active at the
        // press is recorded.
        if (!captured && ready && down && rect.Contains(point)) { captured = true; owner = active; }
        if (!captured) return false;
        // Swallows the gesture while the pointer is still held.
        if (!up && held) return true;
        // A tab switch needs a ready button, the same tab still active, and a release inside the
        // button.
        bool within = ready && owner == active && rect.Contains(point);
        captured = false; blockedFrame = frame + 1;
        if (!up || !within) return true;
        // Switches to the other tab: Archer goes to 1 and any other tab goes to 0.
        target = owner == TabType.Archer ? 1 : 0;
        return true;
    }
}
