using System.Linq;
using AeLa.EasyFeedback;
using Assets.Scripts.Components.StartScreen;
using TMPro;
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
            EngineHost.OnFilled -= ToggleMark;
            EngineHost.OnFilled += ToggleMark;
        }

        public static void BuildStartScreen()
        {
            BuildServices();
            GameObject canvas = new GameObject("StartScreen");
            canvas.SetActive(false);
            StartScreenUi startScreenUi = canvas.AddComponent<StartScreenUi>();
            EngineHost.SetField(startScreenUi, "SettingsPanel", Panels.BuildSettingsPanel(canvas.transform));
            EngineHost.SetField(startScreenUi, "CreditsPanel", Panels.BuildCreditsPanel(canvas.transform));
            ArrangeStartScreen(EngineHost.Fill(startScreenUi));
            SaveLists.Build(startScreenUi.LoadGamePanel);
            BuildGame(EngineHost.LoadAsset<Settings>("Settings"), true, null, canvas);
        }

        /// <summary>
        /// The start screen's screens as the scene has them: the NDA screens (with their confirm
        /// buttons) and the loading screen start hidden; the new-game panel has a page for the game
        /// mode and one for the difficulty options; its toggles flip on click and show a mark when on.
        /// </summary>
        private static void ArrangeStartScreen(StartScreenUi ui)
        {
            ui.ConfirmNdaButton.transform.SetParent(ui.NdaScreen.transform, false);
            ui.ConfirmStreamerNdaButton.transform.SetParent(ui.StreamerNdaScreen.transform, false);
            ui.NdaScreen.SetActive(false);
            ui.StreamerNdaScreen.SetActive(false);
            ui.LoadingScreen.SetActive(false);

            StartGamePanel panel = EngineHost.Fill(ui.StartGamePanel);
            foreach (Component c in new Component[] { panel.BackButton, panel.DifficultyButton, panel.StartButton, panel.NameInputField, panel.DifficultyModesParent, panel.TutorialToggle })
                c.transform.SetParent(panel.GameModePanel.transform, false);
            foreach (Component c in new Component[] { panel.DifficultyBackButton, panel.NoSavesToggle, panel.NoVillagerDeathToggle, panel.NoOnbuDeathToggle, panel.AchievementsDisabledLabel })
                c.transform.SetParent(panel.DifficultyPanel.transform, false);
            foreach (ExposedButton toggle in new[] { panel.TutorialToggle, panel.NoSavesToggle, panel.NoVillagerDeathToggle, panel.NoOnbuDeathToggle })
                toggle.onClick.AddListener(toggle.Toggle);
        }

        /// <summary>
        /// The image a toggled button shows, as a text mark on the screen listing: every button's,
        /// in the scenes, their prefabs and the copies made of them.
        /// </summary>
        private static void ToggleMark(Component component)
        {
            if (component is ExposedButton button && button.ToggledImage != null && button.ToggledImage.GetComponent<TextMeshProUGUI>() == null)
                button.ToggledImage.AddComponent<TextMeshProUGUI>().text = "on";
        }

        public static void BuildMain()
        {
            BuildServices();
            Settings settings = EngineHost.LoadAsset<Settings>("Settings");

            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // The ID camera beside it renders the entity ids that GetID reads back under the mouse.
            GameObject idCamera = new GameObject("IDCamera");
            idCamera.transform.SetParent(camera.transform, false);
            idCamera.AddComponent<Camera>();
            idCamera.AddComponent<GetID>();

            GameObject ui = new GameObject("UIRoot");
            ui.SetActive(false);
            UIRoot uiRoot = ui.AddComponent<UIRoot>();
            // The UI's canvases hit-test the pointer (tooltips, IsOverUI) with one raycaster on the root,
            // whose group the game switches while dragging; the views' and the loading screen's groups are
            // canvases of their own below it.
            foreach (string group in new[] { "StrategyUi", "AnimalUi", "WorldMapUi", "HudCanvas", "LoadingScreenCanvas" })
                EngineHost.SetField(uiRoot, group, Child<CanvasGroup>(ui.transform, group));
            ui.AddComponent<CanvasGroup>().enabled = false;
            uiRoot.GraphicRaycasters.Add(ui.AddComponent<UnityEngine.UI.GraphicRaycaster>());
            EngineHost.SetField(uiRoot, "BuildingDisplay", BuildBuildingDisplay(ui.transform, settings));
            EngineHost.SetField(uiRoot, "WorldMapLocationDisplay", BuildWorldMapLocationDisplay(ui.transform));
            // The scavenging parties and the distance travelled show with the world map's UI.
            EngineHost.SetField(uiRoot, "WorldMapScavengingPartyDisplay", Child<WorldMapScavengingPartyDisplay>(uiRoot.WorldMapUi.transform, "WorldMapScavengingPartyDisplay"));
            EngineHost.SetField(uiRoot, "UserReportPanel", Child<UserReportPanel>(ui.transform, "UserReportPanel"));
            EngineHost.SetField(uiRoot.UserReportPanel, "Config", EngineHost.LoadAsset<EFConfig>("EFConfig"));
            // The loading screen shows the tips of the language file while it is up.
            EngineHost.SetField(uiRoot, "LoadScreen", Child<LoadScreen>(ui.transform, "LoadScreen"));
            uiRoot.LoadScreen.ShowTips = true;
            uiRoot.LoadScreen.TipIdentifier = "LoadingScreen/Tips";
            uiRoot.LoadScreen.MinimumTimeForTipVisibility = 5f;
            // The glossary opens on the first entry of data/.
            EngineHost.SetField(uiRoot, "Glossary", Child<GlossaryDisplay>(ui.transform, "Glossary"));
            uiRoot.Glossary.StartEntry = settings.GlossaryEntries[0];
            // The notification log keeps the last 50 entries.
            EngineHost.SetField(uiRoot, "LogPanel", Child<NotificationLogPanel>(ui.transform, "LogPanel"));
            uiRoot.LogPanel.MaxCount = 50;
            Story.Build(uiRoot, settings);
            // The pause menu's settings panel holds a tab panel per category, as the start screen's.
            EngineHost.SetField(uiRoot, "PauseMenu", Child<PauseMenu>(ui.transform, "PauseMenu"));
            EngineHost.SetField(uiRoot.PauseMenu, "SettingsPanel", Panels.BuildSettingsPanel(uiRoot.PauseMenu.transform));
            // Its buttons are a column: one row each, stepped up and down with the D-pad.
            PauseMenu pause = EngineHost.Fill(uiRoot.PauseMenu);
            foreach (ExposedButton button in new[] { pause.ResumeButton, pause.SaveGameButton, pause.LoadGameButton, pause.SettingsButton, pause.FeedbackButton, pause.DiscordButton, pause.ExitToMainMenuButton })
            {
                SelectableNavigator row = Child<SelectableNavigator>(pause.Navigator.transform, button.name + "Row");
                row.Children.Add(button);
                pause.Navigator.Children.Add(row);
            }
            pause.Navigator.LeftAction = GameActions.Action.SelectTop;
            pause.Navigator.RightAction = GameActions.Action.SelectBottom;

            CreatureUi.Build(uiRoot, settings);
            DetailUi.Build(uiRoot);
            SaveLists.Build(uiRoot.PauseMenu);

            GameObject scene = new GameObject("SceneReferences");
            SceneReferences references = scene.AddComponent<SceneReferences>();
            references.Camera = camera.GetComponent<Camera>();
            references.AnimalAnimator = Child<Animator>(scene.transform, "AnimalAnimator");
            references.AnimalAnimator.runtimeAnimatorController = CreatureAnimator.Build();
            references.UIRoot = uiRoot;
            references.MusicPlayer = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();

            PlaceCameraTargets(EngineHost.Fill(references));
            // The ring menu's sectors follow the menu stick (and D-pad); B backs out of it.
            RingMenuDisplay ring = EngineHost.Fill(uiRoot).RingMenu;
            ring.NavigationActionX = GameActions.Action.SelectionHorizontal;
            ring.NavigationActionY = GameActions.Action.SelectionVertical;
            ring.ResetAction = GameActions.Action.Cancel;
            // The research window shows its progress bar through the section it hides without a research.
            ResearchWindow research = EngineHost.Fill(uiRoot.ResearchWindow);
            research.ResearchProgressBar.transform.SetParent(research.ResearchProgressSection, false);
            // The decision popup's postpone button is hidden until a decision that can wait shows it.
            EngineHost.Fill(uiRoot.DecisionPopup).PostponeButton.gameObject.SetActive(false);
            // A tutorial's side panel: its content in the main panel, which minimising swaps for the
            // minimised one with the button that opens it again.
            TutorialUi tutorial = EngineHost.Fill(EngineHost.Fill(uiRoot.SideInformationHolder).TutorialPrefab);
            foreach (Component c in new Component[] { tutorial.Title, tutorial.Description, tutorial.ObjectiveHolder, tutorial.Hint, tutorial.GlossaryButton, tutorial.MaximizeButton, tutorial.MaximizeButton2 })
                c.transform.SetParent(tutorial.MainPanel.transform, false);
            tutorial.MinimizedButton.transform.SetParent(tutorial.MinimizedPanel.transform, false);

            BuildGame(settings, false, references, ui);
        }

        /// <summary>
        /// Where the scene puts the views' camera places: the creature seen from the side, the
        /// overview high above it, and the world map camera's near and far ends.
        /// </summary>
        private static void PlaceCameraTargets(SceneReferences references)
        {
            references.AnimalViewCameraTarget.position = new Vector3(32f, 40f, -60f);
            references.AnimalViewCameraTarget.rotation = Quaternion.Euler(20f, 0f, 0f);
            references.OverviewCameraTarget.position = new Vector3(32f, 200f, -100f);
            references.OverviewCameraTarget.rotation = Quaternion.Euler(60f, 0f, 0f);
            references.WorldMapCameraCloseTarget.position = new Vector3(32f, 40f, -60f);
            references.WorldMapCameraFarTarget.position = new Vector3(32f, 300f, -300f);
            // The game switches between the two cameras; either is the main camera while it renders.
            references.WorldMapCamera.tag = "MainCamera";
        }

        /// <summary>The building menu lists one category tab for each category a building of the data has.</summary>
        private static BuildingDisplay BuildBuildingDisplay(Transform parent, Settings settings)
        {
            BuildingDisplay display = Child<BuildingDisplay>(parent, "BuildingDisplay");
            RectTransform container = Child<RectTransform>(display.transform, "CategoryButtonContainer");
            EngineHost.SetField(display, "CategoryButtonContainer", container);
            foreach (BuildingCategory category in settings.OccupantSettings
                         .Where(o => o.Type == OccupantType.Building && o.Building.BuildCategory != BuildingCategory.None)
                         .Select(o => o.Building.BuildCategory).Distinct().OrderBy(c => c))
            {
                BuildingCategoryButton button = Child<BuildingCategoryButton>(container, category + "CategoryButton");
                button.Category = category;
                // The category navigator steps through the tabs, as the scene lists them.
                EngineHost.Fill(display).CategoryNavigator.Children.Add(EngineHost.Fill(button).Button);
            }
            // The gamepad's shoulder buttons step through the tabs.
            EngineHost.Fill(display).CategoryNavigator.LeftAction = GameActions.Action.CategoryLeft;
            display.CategoryNavigator.RightAction = GameActions.Action.CategoryRight;
            // The tooltip's notice when the stock does not cover a building's cost.
            EngineHost.Fill(display.BuildingToolTip).MissingResourcesLabel.text = I2.Loc.LocalizationManager.GetTranslation("MainScene/BuildingMenu/MissingResources");
            // The menu's main button answers its action too (B on the keyboard, X on the gamepad).
            display.MainButton.InputAction = GameActions.Action.OpenBuildingMenu;
            // The strip's layout puts each building button right of the strip's start, where the
            // menu shows the hovered building's tooltip (description, durability, costs).
            display.BuildingButtonPrefab.transform.localPosition = new Vector3(1f, 0f, 0f);
            return display;
        }

        /// <summary>The route buttons at a crossroad give the creature the two commands of data/.</summary>
        private static WorldMapLocationDisplay BuildWorldMapLocationDisplay(Transform parent)
        {
            WorldMapLocationDisplay display = Child<WorldMapLocationDisplay>(parent, "WorldMapLocationDisplay");
            DirectionCommandButton direction = Child<DirectionCommandButton>(display.transform, "DirectionButton");
            direction.CommandNorth = EngineHost.LoadAsset<AnimalCommandWithoutHorn>("CrossroadNorth");
            direction.CommandSouth = EngineHost.LoadAsset<AnimalCommandWithoutHorn>("CrossroadSouth");
            // With viewer polls the chat is asked this question (the streamer's name filled in).
            direction.DirectionPollQuestion = new TranslationTerm("MainScene/Scavenging/DirectionPoll");
            // An accepted route locks the buttons while its animation plays.
            direction.AnimationDuration = 2f;
            EngineHost.SetField(display, "DirectionButton", direction);
            // The display shows and hides the route buttons through their parent.
            display.DirectionTransform = direction.transform;
            // And the notice why no party can start, and the mission's duration, through theirs.
            EngineHost.Fill(display).ButtonBlankLabel.transform.SetParent(display.CantStartButtonBlank.transform, false);
            display.DurationLabel.transform.SetParent(display.ScavengingDetails.transform, false);
            return display;
        }

        private static T Child<T>(Transform parent, string name) where T : Component
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
        }

        /// <summary>The singletons both scenes hold; a second copy removes itself, as in the game.</summary>
        private static void BuildServices()
        {
            new GameObject("GameSettings").AddComponent<GameSettings>();
            new GameObject("SteamworkManager").AddComponent<SteamworkManager>();
            GameObject eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            // Its input module sends the submit action (gamepad A, Return) to the selected button.
            eventSystem.AddComponent<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>();
        }

        private static void BuildGame(Settings settings, bool provideSettingsOnly, SceneReferences references, GameObject uiRoot)
        {
            GameObject gameObject = new GameObject("Game");
            gameObject.SetActive(false);
            Game game = gameObject.AddComponent<Game>();
            EngineHost.SetField(game, "settings", settings);
            EngineHost.SetField(game, "provideSettingsOnly", provideSettingsOnly);
            EngineHost.SetField(game, "UIRootTransform", uiRoot);
            // Set even when null: the start screen has no scene references.
            EngineHost.SetField(game, "sceneReferences", references);
            gameObject.SetActive(true);
        }
    }
}
