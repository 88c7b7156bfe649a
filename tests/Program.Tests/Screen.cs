using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>Drives the engine stand-in as a player would: frames, keys, clicks on what a frame shows.</summary>
public static class Play
{
    /// <summary>Both games as if just started: no panel, menu, dialog or popup left from another test.</summary>
    public static void ResetGames()
    {
        Game1.ServerFeatureUI.ClosePanels(); Game1.FeaturePanels.Close();
        Game2.ServerFeatureUI.ClosePanels(); Game2.FeaturePanels.Close();
        typeof(Game1.GameCanvas).GetField("okDialog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(Game2.GameCanvas).GetField("okDialog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Game1.ChatPopup.serverChatPopUp = null; Game2.ChatPopup.serverChatPopUp = null;
        Game1.GameScr.info1 = new Game1.InfoMe(); Game2.GameScr.info1 = new Game2.InfoMe();
        Management.tab = TabType.Archer;
    }

    public static void Frames(int count) { for (int i = 0; i < count; i++) EngineLoop.Frame(1f / 60f); }

    public static void Key(KeyCode key, bool down) { Input.SetKey(key, down); Frames(1); }

    public static void Tap(KeyCode key) { Key(key, true); Key(key, false); }

    public static bool Shows(string text) { return GUI.items.Any(i => i.text != null && i.text.Contains(text)); }

    /// <summary>Runs frames until the text is shown, for at most eight seconds of real time (info lines show three seconds each).</summary>
    public static bool WaitFor(string text) { return Until(() => Shows(text)); }

    public static string Dump(string all = null) { return string.Join("\n", GUI.items.Where(i => i.text != null && (all != null || i.kind != "Texture")).Select(i => i.ToString())); }

    public static bool Until(System.Func<bool> done)
    {
        for (int i = 0; i < 800 && !done(); i++) { Thread.Sleep(10); Frames(1); }
        return done();
    }

    /// <summary>Presses and releases the mouse at the centre of the last frame's (last, or first) item with exactly the text.</summary>
    public static void Click(string text, bool first = false)
    {
        Rect r = first ? GUI.items.First(i => i.text == text).rect : GUI.items.Last(i => i.text == text).rect;
        ClickAt(r.x + r.width / 2, r.y + r.height / 2);
    }

    public static void ClickAt(float x, float y)
    {
        Input.mousePosition = new Vector3(x, UnityEngine.Screen.height - y, 0f);
        Input.SetMouseButton(0, true); Frames(1);
        Input.SetMouseButton(0, false); Frames(1);
    }
}
