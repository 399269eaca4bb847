// Stand-in for Unity's Application, Debug, PlayerPrefs (kept in a file, as on a device), Resources, Screen and Input, plus the Host entry points.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string loadedLevelName { get; internal set; } = string.Empty;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");
        public static void LoadLevel(string name) { Debug.Log("Loading level " + name); Scene.LoadLevel(name); }
        /// <summary>
        /// Unlike Unity, nothing exits. It only sets Host.QuitRequested, which ends Host.Run early.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); Host.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Write(string.Empty, message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Host.Write("Warning: ", message); }
        public static void LogError(object message) { Host.ErrorCount++; Host.Write("Error: ", message); }
        public static void LogException(Exception exception) { Host.ErrorCount++; Host.Write("Exception: ", exception); }
    }

    /// <summary>Kept in a file under Application.persistentDataPath, as on a device: read on first use, written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var e in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                        values[e.Key] = e.Value.ValueKind == JsonValueKind.Number ? e.Value.GetInt32() : (object)e.Value.GetString();
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        internal static void Reset() { values = null; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        /// <summary>
        /// Only SetInt and SetString store values, and the file is read back as ints and strings,
        /// so this stub always returns defaultValue. Unity has SetFloat and returns stored floats.
        /// </summary>
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Missing art: a blank placeholder of the asked type named after the path.</summary>
        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (loaded.TryGetValue(key, out Object found)) return found;
            Object asset;
            if (typeof(Component).IsAssignableFrom(type))
            {
                var prefab = new GameObject(path.Split('/').Last(), true);
                asset = prefab.AddComponent(type);
            }
            else asset = (Object)Activator.CreateInstance(type, true);
            asset.name = path.Split('/').Last();
            return loaded[key] = asset;
        }
        /// <summary>
        /// Always an empty array here, even for a path that Load has served. Unity returns the
        /// assets found under the path.
        /// </summary>
        public static Object[] LoadAll(string path, Type type) { return new Object[0]; }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
        internal static void Reset() { loaded.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// These are writable fields starting at 800 by 480 here. Unity's Screen.width and
        /// Screen.height are read-only and come from the display.
        /// </summary>
        public static int width = 800;
        public static int height = 480;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        internal static int buttonUpFrame = -1;
        /// <summary>
        /// Only button 0 is ever reported here, and only on the frame number that Host.MouseUp set.
        /// Unity reports the other buttons as well.
        /// </summary>
        public static bool GetMouseButtonUp(int button) { return button == 0 && Time.frameCount == buttonUpFrame; }
    }

    /// <summary>
    /// The host's side of the stand-in engine: what Unity's player would do. It runs frames, feeds input,
    /// reads the screen and resets the global state between runs.
    /// </summary>
    public static class Host
    {
        public static bool QuitRequested { get; internal set; }
        public static int ErrorCount { get; internal set; }
        public static readonly List<string> Log = new List<string>();
        public static bool Echo = true;

        internal static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            Log.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        /// <summary>Runs one frame: Start, Update, FixedUpdate, OnGUI, then coroutines.</summary>
        public static void Frame(float deltaTime) { Scene.Frame(deltaTime); }

        /// <summary>Runs frames of the given step until the seconds have passed.</summary>
        public static void Run(float seconds, float step = 0.02f)
        {
            float end = Time.time + seconds - step / 2;
            while (Time.time < end && !QuitRequested) Frame(step);
        }

        public static void LoadScene(string levelName) { Application.loadedLevelName = levelName; }
        /// <summary>The host's part of a level load: the level's own objects, added after the old ones are gone.</summary>
        public static Action<string> LevelLoaded;
        public static void Click(string label) { GUI.clicks.Add(label); }
        public static void Type(string text) { GUI.typed = text; }
        public static void MouseUp(float x, float y) { Input.mousePosition = new Vector3(x, y, 0); Input.buttonUpFrame = Time.frameCount + 1; }

        /// <summary>What is on screen: the last OnGUI pass and the text of every active text component.</summary>
        public static List<string> ScreenLines()
        {
            var lines = new List<string>(GUI.Collapsed());
            foreach (GameObject g in Scene.objects.ToArray())
                if (g && g.activeInHierarchy)
                    foreach (Component c in g.components)
                        if (c is IScreenText t && t.ScreenText.Length > 0 && (!(c is Behaviour b) || b.enabled))
                            lines.Add(g.name + ": " + t.ScreenText);
            return lines;
        }

        /// <summary>Empties the scene and every stand-in's global state.</summary>
        public static void Reset()
        {
            Scene.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Time.Reset();
            GUI.Reset();
            Network.Reset();
            Input.buttonUpFrame = -1;
            Screen.width = 800;
            Screen.height = 480;
            Application.loadedLevelName = string.Empty;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            QuitRequested = false;
            ErrorCount = 0;
            Log.Clear();
            GooglePlayGames.PlayGamesPlatform.Reset();
            PhotonNetwork.Reset();
            Purchasing.BillingStore.Reset();
            GameKitManager.Reset();
        }
    }

    internal interface IScreenText { string ScreenText { get; } }
}
