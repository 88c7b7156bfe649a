using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>Drives the engine stand-in as a player would: frames, keys, clicks on what a frame shows.</summary>
public static class Play
{
    public static void Frames(int count) { for (int i = 0; i < count; i++) EngineLoop.Frame(1f / 60f); }

    public static void Key(KeyCode key, bool down) { Input.SetKey(key, down); Frames(1); }

    public static void Tap(KeyCode key) { Key(key, true); Key(key, false); }

    public static bool Shows(string text) { return GUI.items.Any(i => i.text != null && i.text.Contains(text)); }

    /// <summary>Runs frames until the text is shown, for at most two seconds of real time.</summary>
    public static bool WaitFor(string text)
    {
        for (int i = 0; i < 200 && !Shows(text); i++) { Thread.Sleep(10); Frames(1); }
        return Shows(text);
    }

    /// <summary>Presses and releases the mouse at the centre of the last frame's item that shows the text.</summary>
    public static void Click(string text)
    {
        Rect r = GUI.items.Last(i => i.text != null && i.text.Contains(text)).rect;
        ClickAt(r.x + r.width / 2, r.y + r.height / 2);
    }

    public static void ClickAt(float x, float y)
    {
        Input.mousePosition = new Vector3(x, UnityEngine.Screen.height - y, 0f);
        Input.SetMouseButton(0, true); Frames(1);
        Input.SetMouseButton(0, false); Frames(1);
    }
}
