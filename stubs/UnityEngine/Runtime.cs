// Stand-in for Unity's Time, Application, Debug, Input, Screen and Cursor (the real engine is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        static double _realtime;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        // Real time here is the host's simulated clock, so runs are repeatable.
        public static float realtimeSinceStartup => (float)_realtime;
        public static double realtimeSinceStartupAsDouble => _realtime;

        /// <summary>
        /// Each frame here advances by EngineHost.FrameStep rather than by measured time, so
        /// deltaTime follows that step and not the load, unlike Unity.
        /// </summary>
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
        /// <summary>
        /// Unity derives this path from the company and product names; here it comes from
        /// GAME_PERSISTENT_DATA_PATH or a fixed folder under the user profile, and the folder is
        /// created on first read.
        /// </summary>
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
        /// <summary>
        /// Unity returns the version set in the player settings; this stub uses the entry
        /// assembly's version, trimmed to three parts.
        /// </summary>
        public static string version => (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version?.ToString(3) ?? "0.0.0";
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            Console.WriteLine("[app] quit");
        }
        /// <summary>
        /// Unity opens the address in the system's handler; this stub only prints it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[app] open url " + url);
    }

    public static class Debug
    {
        static void Write(string kind, object message) => Console.WriteLine("[" + kind + "] " + message);
        public static void Log(object message) => Write("log", message);
        public static void LogWarning(object message) => Write("warning", message);
        public static void LogError(object message) => Write("error", message);
        public static void LogError(object message, Object context) => Write("error", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("error", string.Format(format, args));
        // The frames of the engine's reflective call into the game are left out, as Unity's log shows none.
        public static void LogException(Exception exception) =>
            Write("exception", string.Join("\n", exception.ToString().Split('\n').Where(l => !l.Contains(" System.Reflection.") && !l.Contains(" InvokeStub_"))));
        // Pauses the editor; a built player goes on.
        public static void Break() { }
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
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && mouseDown[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && mouseUp[button];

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
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        // The display (as Unity: the desktop's mode, whatever the window's size) and the modes it offers.
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            currentResolution,
        };
        public static void SetResolution(int width, int height, FullScreenMode mode) { _width = width; _height = height; fullScreenMode = mode; }
    }

    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        internal static Texture2D current;
        /// <summary>
        /// Only the texture is kept; the hotspot and mode are ignored.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }
}
