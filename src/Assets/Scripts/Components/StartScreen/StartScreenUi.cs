/*
 * Main menu controller and the parent that its panels call back into. Awake initialises and hides
 * every panel; Update then routes each frame's input: the intro video takes over exclusively when
 * playing, otherwise NDA confirmations, menu buttons, external links and quit are handled and each
 * panel is opened and updated through CheckButtonPressedAndUiLoaded. RefreshUi sets Load and
 * Resume visibility from the save files and is called again by panels after changes. The last used
 * input device is tracked so gamepad focus can be restored to a sensible button, and controller
 * connect and disconnect events are subscribed in OnEnable and removed in OnDisable.
 */
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using I2.Loc;

namespace Assets.Scripts.Components.StartScreen
{
    public class StartScreenUi : MonoBehaviour, UI.Components.StartScreen.IParentUi
    {

        public ExposedButton ResumeButton;
        public ExposedButton RoadmapButton;
        public ExposedButton DiscordButton;
        public ExposedButton CreditsButton;
        public ExposedButton SettingsButton;
        public ExposedButton StartGameButton;
        public ExposedButton QuitGameButton;
        public ExposedButton LoadGameButton;
        public ExposedButton FollowButton;
        public NewsPanel NewsPanel;

        public ExposedButton ConfirmNdaButton;
        public ExposedButton ConfirmStreamerNdaButton;

        public TextMeshProUGUI VersionLabel;

        public GameObject NdaScreen;
        public GameObject StreamerNdaScreen;
        public GameObject LoadingScreen;

        public StartGamePanel StartGamePanel;
        public SettingsPanel SettingsPanel;
        public LoadGamePanel LoadGamePanel;
        public BackersPanel CreditsPanel;
        public DemoWelcomeScreen DemoWelcomeScreen;

        private ExposedButton _lastPressedButton;
        private InputDeviceType _lastDeviceInputType;
        private bool _firstSessionStart;

        public void Awake()
        {
            // FirstTimePlaying stays true only if it already was and no save file exists.
            Game.Data.FirstTimePlaying &= SaveSystem.GetSaveFileCount() <= 0;
            UISystem.SetPlayer();

            LoadGamePanel.Init(this, true);
            StartGamePanel.Init(this);
            SettingsPanel.Init(this);
            CreditsPanel.Init(this);
            NewsPanel.Init();
            DemoWelcomeScreen.Init(this);

            StartGamePanel.Show(false);
            LoadGamePanel.Show(false);
            SettingsPanel.Show(false);
            CreditsPanel.Show(false);

            // The welcome screen is only flagged here and shown in OnEnable, which clears the flag
            // so it appears once per instance.
            if (Game.Data.FirstSessionStart) { _firstSessionStart = true; }

            Game.Settings.UpdateCursorDeviceSpecific();
            RefreshUi();
            // The time scale is restored to normal speed on entering the menu.
            Time.timeScale = 1;
        }



        public void OnEnable()
        {
            Rewired.ReInput.ControllerConnectedEvent += ReInput_ControllerConnectedEvent;
            Rewired.ReInput.ControllerDisconnectedEvent += ReInput_ControllerDisconnectedEvent;
            UISystem.SetMenuInputActionMaps();
            // With a gamepad, a button must be selected or the menu cannot be navigated.
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            {
                SelectNavigationObject();
            }

            if (_firstSessionStart)
            {
                DemoWelcomeScreen.Show(true);
                _firstSessionStart = false;
            }
        }

        public void OnDisable()
        {
            Rewired.ReInput.ControllerConnectedEvent -= ReInput_ControllerConnectedEvent;
            Rewired.ReInput.ControllerDisconnectedEvent -= ReInput_ControllerDisconnectedEvent;
        }

        private void ReInput_ControllerDisconnectedEvent(ControllerStatusChangedEventArgs obj)
        {
            UISystem.DeviceDisconnected(obj);
        }

        private void ReInput_ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
        {
            UISystem.DeviceConnected(obj);
        }

        public void RefreshUi()
        {
            // Load appears whenever any save exists; Resume only when the newest save is
            // compatible.
            if (SaveSystem.GetAllSaveFiles().Count > 0)
            {
                LoadGameButton.gameObject.SetActive(true);
                var newestSave = SaveSystem.GetNewestSaveFile();
                ResumeButton.gameObject.SetActive(SaveSystem.IsCompatible(newestSave));
            }
            else
            {
                // Focus is moved to Start before Load or Resume is hidden, so the selection never
                // stays on a hidden button.
                if (EventSystem.current.currentSelectedGameObject == LoadGameButton.gameObject || EventSystem.current.currentSelectedGameObject == ResumeButton.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(StartGameButton.gameObject);
                }
                LoadGameButton.gameObject.SetActive(false);
                ResumeButton.gameObject.SetActive(false);
            }

            // Recording the device here gives Update's change check its starting point and is what
            // SelectNavigationObject reads.
            _lastDeviceInputType = UISystem.GetCurrentInputDeviceType();
        }

        public void ShowLoadingScreen()
        {
            LoadingScreen.gameObject.SetActive(true);
        }

        public void Update()
        {
            UISystem.PreUpdate();
            // While the intro video panel is active, only StartGamePanel is updated, which drives
            // the video, and the rest of the menu ignores input.
            if (StartGamePanel.VideoCanvas.Panel.activeSelf)
            {
                StartGamePanel.UpdateUi(null);
                return;
            }

            if (ConfirmNdaButton.Pressed())
            {
                NdaScreen.SetActive(false);
                // Confirming either notice stores the same confirmation and, with a gamepad,
                // restores menu focus.
                GameSettings.Instance.NdaConfirmed = true;

                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    SelectNavigationObject();
                }
            }
            if (ConfirmStreamerNdaButton.Pressed())
            {
                StreamerNdaScreen.SetActive(false);
                GameSettings.Instance.NdaConfirmed = true;

                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    SelectNavigationObject();
                }
            }


            // The version label is rebuilt every frame from the localised term with the
            // application version inserted and right-to-left text fixed when needed.
            string versionTerm = LocalizationManager.GetTranslation("StartScene/VersionNumber", false);
            LocalizationManager.ApplyLocalizationParams(ref versionTerm, "VersionNumber", Application.version);
            versionTerm = LocalizationManager.FixRTL_IfNeeded(versionTerm, 0, true);
            VersionLabel.SetLocalizedString(versionTerm);
            CreditsPanel.UpdateUi(null);

            DemoWelcomeScreen.UpdateUi(null);

            NewsPanel.UpdateUi(null);
            if (ResumeButton.Pressed())
            {
                // The loading screen is shown before the last save starts loading.
                ShowLoadingScreen();
                SaveSystem.LoadLastSave();
            }

            // StartGamePanel is updated even when hidden so its video canvas keeps running.
            CheckButtonPressedAndUiLoaded(StartGameButton, StartGamePanel, true);
            CheckButtonPressedAndUiLoaded(LoadGameButton, LoadGamePanel);
            CheckButtonPressedAndUiLoaded(CreditsButton, CreditsPanel);


            CheckButtonPressedAndUiLoaded(SettingsButton, SettingsPanel);

            if (RoadmapButton.Pressed())
            {
                // Opens the community roadmap page in the system browser.
                Application.OpenURL("https://studio.example/community/index.php?/topic/14375-early-access-roadmap/");
            }

            if (DiscordButton.Pressed())
            {
                // Opens the community chat invite in the system browser.
                Application.OpenURL("https://discord.gg/INVITE_CODE");
            }
            if (FollowButton.Pressed())
            {
                SteamworkManager.ShowDeveloperPage();
            }

            if (QuitGameButton.Pressed())
            {
                Application.Quit();
            }

            InputDeviceType newInputDeviceType = UISystem.GetCurrentInputDeviceType();

            // On a device change the remembered button is forgotten, so focus falls back to a
            // default, and it is only reselected when no panel is open.
            if (_lastDeviceInputType != newInputDeviceType)
            {
                _lastPressedButton = null;
                _lastDeviceInputType = newInputDeviceType;
                Game.Settings.UpdateCursorDeviceSpecific();

                if (!StartGamePanel.IsShown() && !LoadGamePanel.IsShown() && !SettingsPanel.IsShown() && !CreditsPanel.IsShown())
                {
                    SelectNavigationObject();
                }
            }
        }
        ///<remarks>   Checks If a Button got pressed and updates the Ui of corresponding panel   </remarks>
        ///<param name="forceUpdate"> forces an update of the ui regardless of if its visibility  </param>
        private void CheckButtonPressedAndUiLoaded(ExposedButton button, PanelBase panel, bool forceUpdate = false)
        {
            // Selection is cleared before the panel opens so the menu button does not keep focus,
            // and the button is remembered for restoring focus later.
            if (button.Pressed())
            {
                EventSystem.current?.SetSelectedGameObject(null);
                panel.Show(true);
                _lastPressedButton = button;
            }

            if (panel.IsShown() || forceUpdate)
            {
                panel.UpdateUi(null);
            }
        }

        /// <summary>
        /// Acts only for gamepad input. A remembered button that is no longer active is dropped,
        /// and the fallback order is the welcome screen's OK button, then Resume if visible, then
        /// Start.
        /// </summary>
        public void SelectNavigationObject()
        {
            if (_lastDeviceInputType == InputDeviceType.Gamepad)
            {
                if (_lastPressedButton != null && !_lastPressedButton.gameObject.activeInHierarchy)
                {
                    _lastPressedButton = null;
                }
                if (_lastPressedButton == null)
                {
                    if (DemoWelcomeScreen.gameObject.activeInHierarchy)
                    {
                        _lastPressedButton = DemoWelcomeScreen.OkButton;
                    }
                    else if (ResumeButton.gameObject.activeSelf)
                    {
                        _lastPressedButton = ResumeButton;
                    }
                    else
                    {
                        _lastPressedButton = StartGameButton;
                    }
                }

                if (_lastPressedButton != null)
                {
                    _lastPressedButton.Select();
                }
            }
        }
    }
}
