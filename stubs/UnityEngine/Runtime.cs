// Stand-in for Unity's Time, Application, PlayerPrefs, Debug, Input, Screen and Cursor (the real engine is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static double _realtime;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeSinceLevelLoad => time - LevelLoadTime;
        internal static float LevelLoadTime;
        // Real time here is the host's simulated clock, so runs are repeatable.
        public static float realtimeSinceStartup => (float)_realtime;
        public static double realtimeSinceStartupAsDouble => _realtime;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = EngineHost.FrameStep;
            deltaTime = EngineHost.FrameStep * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            _realtime += unscaledDeltaTime;
        }
    }

    public static class Application
    {
        static string _persistent;
        public static string persistentDataPath
        {
            get
            {
                if (_persistent != null) return _persistent;
                var p = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-player");
                Directory.CreateDirectory(p);
                return _persistent = p;
            }
        }
        public static string dataPath => EngineHost.DataPath;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static string version => (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version?.ToString(3) ?? "0.0.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static event Action quitting;

        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            Console.WriteLine("[app] quit");
            quitting?.Invoke();
        }
        public static void Quit(int exitCode) => Quit();
        public static void OpenURL(string url) => Console.WriteLine("[app] open url " + url);
    }

    public static class PlayerPrefs
    {
        static JObject _data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static JObject Data
        {
            get
            {
                if (_data != null) return _data;
                _data = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                return _data;
            }
        }
        static void Set(string key, JToken v) { Data[key] = v; Save(); }
        public static void Save() => File.WriteAllText(FilePath, Data.ToString(Formatting.Indented));
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
        public static void DeleteAll() { Data.RemoveAll(); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Data[key] is JValue v && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data[key] is JValue v && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer) ? v.Value<float>() : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data[key] is JValue v && v.Type == JTokenType.String ? v.Value<string>() : defaultValue;
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        static void Write(string kind, object message) => Console.WriteLine("[" + kind + "] " + message);
        public static void Log(object message) => Write("log", message);
        public static void Log(object message, Object context) => Write("log", message);
        public static void LogFormat(string format, params object[] args) => Write("log", string.Format(format, args));
        public static void LogWarning(object message) => Write("warning", message);
        public static void LogWarning(object message, Object context) => Write("warning", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("warning", string.Format(format, args));
        public static void LogError(object message) => Write("error", message);
        public static void LogError(object message, Object context) => Write("error", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("error", string.Format(format, args));
        public static void LogException(Exception exception) => Write("exception", exception);
        public static void LogException(Exception exception, Object context) => Write("exception", exception);
        public static void Assert(bool condition) { if (!condition) Write("error", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("error", "Assertion failed: " + message); }
        // Pauses the editor; a built player goes on.
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), tapped = new HashSet<KeyCode>();
        internal static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        internal static string typed = "";
        internal static Vector2 scroll;

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta => scroll;
        public static string inputString => typed;
        public static bool anyKey => held.Count > 0 || mouseHeld[0] || mouseHeld[1] || mouseHeld[2];
        public static bool anyKeyDown => down.Count > 0 || mouseDown[0] || mouseDown[1] || mouseDown[2];
        public static bool mousePresent => true;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && mouseDown[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && mouseUp[button];
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll.y : 0f;

        // Clears what lasts one frame; taps release now (seen as key-up in the next frame).
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            for (int i = 0; i < 3; i++) { mouseDown[i] = false; mouseUp[i] = false; }
            scroll = Vector2.zero;
            typed = "";
            foreach (var k in tapped) { held.Remove(k); up.Add(k); }
            tapped.Clear();
        }
    }

    public static class Screen
    {
        static int _width = 1920, _height = 1080;
        public static int width => _width;
        public static int height => _height;
        public static float dpi => 96f;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = _width, height = _height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
        public static void SetResolution(int width, int height, FullScreenMode mode) { _width = width; _height = height; fullScreenMode = mode; }
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static Texture2D current;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }
}
