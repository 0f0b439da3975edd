using Assets.Scripts.Components.StartScreen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    /// <summary>
    /// The two scenes the game loads by name, each as its few root objects with the game's own
    /// components. Everything below them comes from the engine stand-in's serialized-reference rule.
    /// </summary>
    public static class Scenes
    {
        public const string StartScreen = "Scenes/Startscreen";
        public const string Main = "Scenes/Main";

        public static void Register()
        {
            EngineHost.RegisterScene(StartScreen, BuildStartScreen);
            EngineHost.RegisterScene(Main, BuildMain);
        }

        public static void BuildStartScreen()
        {
            BuildServices();
            GameObject canvas = new GameObject("StartScreen");
            canvas.SetActive(false);
            canvas.AddComponent<StartScreenUi>();
            BuildGame(true, null, canvas);
        }

        public static void BuildMain()
        {
            BuildServices();

            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            GameObject ui = new GameObject("UIRoot");
            ui.SetActive(false);
            UIRoot uiRoot = ui.AddComponent<UIRoot>();

            GameObject scene = new GameObject("SceneReferences");
            SceneReferences references = scene.AddComponent<SceneReferences>();
            references.Camera = camera.GetComponent<Camera>();
            references.UIRoot = uiRoot;
            references.MusicPlayer = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();

            BuildGame(false, references, ui);
        }

        /// <summary>The singletons both scenes hold; a second copy removes itself, as in the game.</summary>
        private static void BuildServices()
        {
            new GameObject("GameSettings").AddComponent<GameSettings>();
            new GameObject("SteamworkManager").AddComponent<SteamworkManager>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        private static void BuildGame(bool provideSettingsOnly, SceneReferences references, GameObject uiRoot)
        {
            GameObject gameObject = new GameObject("Game");
            gameObject.SetActive(false);
            Game game = gameObject.AddComponent<Game>();
            EngineHost.SetField(game, "settings", EngineHost.LoadAsset<Settings>("Settings"));
            EngineHost.SetField(game, "provideSettingsOnly", provideSettingsOnly);
            EngineHost.SetField(game, "UIRootTransform", uiRoot);
            if (references != null)
                EngineHost.SetField(game, "sceneReferences", references);
            gameObject.SetActive(true);
        }
    }
}
