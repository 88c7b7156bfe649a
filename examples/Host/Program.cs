// The host example: does the engine's part for one component (frame loop, input, screen) and
// nothing more. The input script comes on standard input, one word a line; see the README.
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Host
{
    static int Main(string[] args)
    {
        Type type = args.Length == 1 ? typeof(Management).Assembly.GetType(args[0]) : null;
        if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            Console.Error.WriteLine("usage: Host Management|MurimPreview|MurimSkillRehearsal < script");
            return 2;
        }
        GameObject root = new GameObject(args[0]);
        typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(root, null);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            switch (w[0])
            {
                case "key": Input.SetKey(Enum.Parse<KeyCode>(w[2]), w[1] == "down"); break;
                case "mouse":
                    Input.mousePosition = new Vector3(Float(w[2]), Screen.height - Float(w[3]), 0f);
                    if (w[1] != "move") Input.SetMouseButton(0, w[1] == "down");
                    break;
                case "touch":
                    Input.SetTouch(w[1] == "down" ? TouchPhase.Began : w[1] == "up" ? TouchPhase.Ended : TouchPhase.Moved,
                        new Vector2(Float(w[2]), Screen.height - Float(w[3])));
                    break;
                case "wheel": Input.mouseScrollDelta = new Vector2(0f, Float(w[1])); break;
                case "frames":
                    for (int i = int.Parse(w[1]); i > 0 && !Application.quitRequested; i--) EngineLoop.Frame(1f / 60f);
                    break;
                case "wait": Thread.Sleep(int.Parse(w[1])); break;
                case "screen": Screen.width = int.Parse(w[1]); Screen.height = int.Parse(w[2]); break;
                case "platform": Application.platform = Enum.Parse<RuntimePlatform>(w[1]); break;
                case "lowmemory": Application.RaiseLowMemory(); break;
                case "print":
                    Console.WriteLine("--- frame " + Time.frameCount);
                    foreach (GUIItem item in GUI.items)
                        if (item.text != null && (item.kind != "Texture" || w.Length > 1)) Console.WriteLine(item);
                    break;
                default: Console.Error.WriteLine("unknown script word: " + line); return 2;
            }
        }
        EngineLoop.Clear();
        return 0;
    }

    static float Float(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
}
