// Stand-in for Unity's UnityEngine.SceneManagement (the real engine is not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>
    /// Only a handle is held; unlike Unity's Scene, there is no name, buildIndex, isLoaded or
    /// IsValid.
    /// </summary>
    public struct Scene
    {
        internal int m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        static int _nextHandle = 2;
        static Scene _active = new Scene { m_Handle = 1 };
        internal static readonly Scene DontDestroyScene = new Scene { m_Handle = -1 };
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.pendingScene = (sceneName, mode);

        // Runs at the end of the frame: unload the old scene (not DontDestroyOnLoad objects) and build the new one.
        internal static void DoLoad(string name, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (mode == LoadSceneMode.Single) Engine.UnloadScene();
            var scene = new Scene { m_Handle = _nextHandle++ };
            var previous = _active;
            _active = scene;
            Engine.suspended++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.suspended--; }
            foreach (var root in Engine.LiveObjects().Where(g => g.transform.parent == null)) Engine.FillTree(root);
            foreach (var root in Engine.LiveObjects().Where(g => g.transform.parent == null)) Engine.Refresh(root);
            if (mode == LoadSceneMode.Additive) _active = previous;
        }
    }
}
