// Stand-in for the Unity engine: objects, behaviours and the frame loop that a host drives,
// application and screen state, time, logging, stored preferences and loaded resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public static void Destroy(Object obj)
        {
            // Destruction is immediate here, so OnDisable and OnDestroy run inside this call, and
            // a destroyed GameObject keeps its behaviours in the frame loop; Unity defers
            // destruction until after the current Update loop and destroys a GameObject's
            // components with it.
            if (obj == null) return;
            obj.destroyed = true;
            if (obj is MonoBehaviour behaviour) EngineLoop.Remove(behaviour);
        }
        /// <summary>
        /// Empty here; in Unity it keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        /// <summary>As in the engine, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public sealed class GameObject : Object
    {
        public string name;
        public GameObject(string name) { this.name = name; }
        /// <summary>Adds the behaviour to the frame loop and calls its Awake and OnEnable, as the engine does.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { gameObject = this };
            EngineLoop.Add(component);
            return component;
        }
    }

    /// <summary>
    /// Stand-in only: the engine's player loop. A host (or a test) calls Frame once a frame after
    /// setting input, screen and platform; it calls each live behaviour's Start once, then Update
    /// and OnGUI, by name as the engine does.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        internal static void Add(MonoBehaviour behaviour)
        {
            live.Add(behaviour);
            Call(behaviour, "Awake");
            Call(behaviour, "OnEnable");
        }

        internal static void Remove(MonoBehaviour behaviour)
        {
            if (!live.Remove(behaviour)) return;
            started.Remove(behaviour);
            Call(behaviour, "OnDisable");
            Call(behaviour, "OnDestroy");
        }

        /// <summary>Destroys every behaviour, so a test starts from an empty scene.</summary>
        public static void Clear()
        {
            foreach (MonoBehaviour behaviour in live.ToArray()) Object.Destroy(behaviour);
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Advances by the frame's delta, so it matches Time.time here; in Unity
            // realtimeSinceStartup follows the wall clock.
            Time.realtimeSinceStartup += deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour behaviour in live.ToArray())
                if (started.Add(behaviour)) Call(behaviour, "Start");
            foreach (MonoBehaviour behaviour in live.ToArray()) Call(behaviour, "Update");
            GUI.BeginFrame();
            // OnGUI runs once per frame here; Unity can call it several times a frame, once per
            // GUI event.
            foreach (MonoBehaviour behaviour in live.ToArray()) Call(behaviour, "OnGUI");
            Input.EndFrame();
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (info == null) return;
            try { info.Invoke(behaviour, null); }
            catch (TargetInvocationException error) { throw error.InnerException ?? error; }
        }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, Android, IPhonePlayer }

    public static class Application
    {
        static string data, persistent;
        public static int targetFrameRate = -1;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        /// <summary>Stand-in only: set by Quit; the host ends its loop.</summary>
        public static bool quitRequested;
        public static event Action lowMemory;

        /// <summary>The project's Assets folder: the nearest one above the working or program folder.</summary>
        public static string dataPath
        {
            get
            {
                if (data != null) return data;
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                        if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources"))) return data = Path.Combine(dir.FullName, "Assets");
                return data = Path.GetFullPath("Assets");
            }
            set { data = value; }
        }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string persistentDataPath
        {
            get { return persistent ?? (persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MurimClient")); }
            set { persistent = value; }
        }
        public static void Quit() { quitRequested = true; }
        /// <summary>Stand-in only: the host raises the device's low-memory warning.</summary>
        public static void RaiseLowMemory() { lowMemory?.Invoke(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("WARNING: " + message); }
        public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
    }

    public static class Time
    {
        public static float time, deltaTime, realtimeSinceStartup;
        public static int frameCount;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        /// <summary>
        /// The fullscreen argument is ignored and the size changes at once; Unity applies a
        /// resolution switch when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    /// <summary>Key/value store kept in memory and written to a file under persistentDataPath by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                values = File.Exists(loadedFrom)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(loadedFrom))
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        /// <summary>
        /// Prefs reach the file only through Save here; Unity also writes them when the application
        /// quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>Loads from Assets/Resources: a PNG as Texture2D, any file as TextAsset.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(path)) continue;
                if (typeof(T) == typeof(TextAsset)) return new TextAsset { bytes = File.ReadAllBytes(file) } as T;
                if (typeof(T) == typeof(Texture2D) && file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    Texture2D texture = new Texture2D(2, 2);
                    if (texture.LoadImage(File.ReadAllBytes(file))) return texture as T;
                }
            }
            return null;
        }
        /// <summary>
        /// Flags the asset so it compares equal to null; in Unity the reference stays valid and the
        /// asset reloads when next used.
        /// </summary>
        public static void UnloadAsset(Object asset) { if (asset != null) asset.destroyed = true; }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
