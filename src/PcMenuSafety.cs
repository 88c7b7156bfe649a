using System;
using UnityEngine;

/// <summary>
/// Routes the X and Escape close keys for the menu: a key that is still held
/// down cannot reopen or close again until it has been released.
/// </summary>
public sealed class PcMenuSafety
{
    private bool xHeld, escapeHeld, xConsumed, escapeConsumed;
    private bool plainMenu, reportedWorldError;

    /// <summary>
    /// A menu transition can complete while the key that started it is still
    /// down. A close from that key therefore must not publish its release to
    /// the paused world before the user has physically released the key.
    /// </summary>
    public void Opened()
    {
        plainMenu = false;
        reportedWorldError = false;
        // A key already down when the menu opens is marked consumed, so its later release stays
        // with the menu.
        xConsumed |= xHeld;
        escapeConsumed |= escapeHeld;
    }

    /// <summary>
    /// Returns true when the event is swallowed. Only a fresh X or Escape press closes the menu,
    /// and only while the menu is open and no modal is. A key that is still held closes nothing. A
    /// release clears both flags and reports whether the press was consumed, so the world never
    /// sees the release of a key that closed the menu.
    /// </summary>
    public bool RouteKey(KeyCode key, bool down, bool menuOpen, bool modalOpen, Action close)
    {
        if (key != KeyCode.X && key != KeyCode.Escape) return false;
        bool held = key == KeyCode.X ? xHeld : escapeHeld;
        bool consumed = key == KeyCode.X ? xConsumed : escapeConsumed;
        if (!down) { if (key == KeyCode.X) { xHeld = false; xConsumed = false; } else { escapeHeld = false; escapeConsumed = false; } return consumed; }
        if (held) return consumed || menuOpen;
        if (key == KeyCode.X) xHeld = true; else escapeHeld = true;
        if (!menuOpen || modalOpen) return false;
        if (key == KeyCode.X) xConsumed = true; else escapeConsumed = true;
        close();
        return true;
    }

    public void ReportWorldError(Exception error)
    {
        // Logs only once per opening, because Opened resets this flag.
        if (reportedWorldError) return;
        reportedWorldError = true;
        Debug.LogWarning("[PC100 Menu] World paint failed; keeping menu usable. " + error);
    }

    /// <summary>
    /// A rich renderer fault reverts to the plain menu; a fault in the plain
    /// path closes the menu, so it cannot repeat every frame.
    /// </summary>
    public void Paint(Action rich, Action fallback, Action close)
    {
        if (!plainMenu)
        {
            try { rich(); }
            catch (Exception error) { plainMenu = true; Debug.LogWarning("[PC100 Menu] Using plain menu after paint failure. " + error); }
        }
        if (plainMenu)
        {
            try { fallback(); }
            catch (Exception error) { close(); Debug.LogWarning("[PC100 Menu] Closed failed menu. " + error); }
        }
    }
}
