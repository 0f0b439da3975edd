/*
 * New-game setup screen: the player names the save, picks a difficulty mode, chooses whether to
 * play the tutorial and can open a difficulty sub-view with three extra toggles. Mode buttons are
 * rebuilt on each show from Game.Settings.DifficultyModeSettings and report back through
 * SelectMode and IsModeSelected. Pressing Start plays the intro through VideoCanvas, and
 * StartNewGame turns the collected choices into the current save and loads the main scene.
 * UpdateUi drives VideoCanvas every frame, even while the panel itself is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI.Components.StartScreen;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Components.StartScreen
{
    public class StartGamePanel : PanelBase
    {
        public ExposedButton BackButton;
        public ExposedButton DifficultyButton;
        public ExposedButton StartButton;
        public TextMeshProUGUI AchievementsDisabledLabel;

        public TMP_InputField NameInputField;

        public Transform DifficultyModesParent;
        public DifficultyModeButton ModeButtonPrefab;
        public ExposedButton TutorialToggle;
        public GameObject GameModePanel;
        public GameObject DifficultyPanel;
        public ExposedButton DifficultyBackButton;

        public ExposedButton NoSavesToggle;
        public ExposedButton NoVillagerDeathToggle;
        public ExposedButton NoOnbuDeathToggle;

        public VerticalNavigator Navigator;
        public SelectableNavigator TextNavigator;
        public ExposedButtonListNavigator ModeSelector;

        public VerticalNavigator DifficultiesSelector;

        public VideoPanel VideoCanvas;


        private DifficultyModeSetting _selectedMode;
        /// <summary>
        /// Stays null until the first show, which is why UpdateUi checks it before use.
        /// </summary>
        private Dictionary<DifficultyModeSetting, DifficultyModeButton> _modeButtons;

        /// <summary>
        /// Cached toggle states, copied from the toggles when the difficulty view closes and
        /// written back when it reopens; StartNewGame reads these, not the toggles.
        /// </summary>
        private bool _noSavesToggled;
        private bool _noVillagerDeathToggled;
        private bool _noOnbuDeathToggled;

        /// <summary>
        /// Read live from the toggle, so switching the tutorial on immediately affects mode
        /// availability and the difficulty button.
        /// </summary>
        private bool HasTutorial => TutorialToggle.IsToggled();

        public override void Init(World world)
        {

        }

        /// <summary>
        /// Both navigators start disabled; Show and ShowDifficultyPanel enable them only for
        /// gamepad input.
        /// </summary>
        public override void Init(UI.Components.StartScreen.IParentUi startScreenUi)
        {
            base.Init(startScreenUi);
            _parentUi = startScreenUi;
            VideoCanvas.Init(startScreenUi, this);

            NameInputField.SetLocalizedString(LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/NewSave"));

            DifficultiesSelector.enabled = false;
            DifficultyPanel.SetActive(false);
            DifficultiesSelector.Init();

            Navigator.enabled = false;
            Navigator.Init();
        }

        /// <summary>
        /// Destroys the old mode buttons and builds one per configured mode, registering each in
        /// the dictionary and the navigator before the navigator is initialised. The selection is
        /// cleared because the old buttons are gone.
        /// </summary>
        private void InitChoices()
        {
            foreach (Transform child in DifficultyModesParent.transform)
            {
                Destroy(child.gameObject);
            }
            ModeSelector.Children.Clear();
            _modeButtons = new Dictionary<DifficultyModeSetting, DifficultyModeButton>();
            _selectedMode = null;

            foreach (DifficultyModeSetting mode in Game.Settings.DifficultyModeSettings)
            {
                DifficultyModeButton buttonInstance = Instantiate(ModeButtonPrefab, DifficultyModesParent);
                buttonInstance.Init(this, mode);
                _modeButtons.Add(mode, buttonInstance);
                ModeSelector.Children.Add(buttonInstance.Button);
            }

            ModeSelector.Init();
        }

        public override void UpdateUi(World world)
        {
            VideoCanvas.UpdateUi(world);
            if (IsShown())
            {
                // The warning appears when either no-death toggle is on; the no-saves toggle does
                // not trigger it.
                if(!NoOnbuDeathToggle.IsToggled() && !NoVillagerDeathToggle.IsToggled()) {
                    AchievementsDisabledLabel.text = " ";
                } else {
                    AchievementsDisabledLabel.SetLocalizedString(LocalizationManager.GetTermTranslation("StartScene/StartGame/AchievementsDisabled"));
                }

                // The difficulty view and the game-mode view are handled as mutually exclusive
                // states.
                if (DifficultyPanel.activeInHierarchy)
                {
                    DifficultiesSelector.UpdateUI();

                    if (DifficultyBackButton.Pressed())
                    {
                        // The panel is active here, so this call always closes it.
                        ShowDifficultyPanel(!DifficultyPanel.activeInHierarchy);
                    }
                }
                else if (GameModePanel.activeInHierarchy)
                {



                    
                    // Start needs a selected mode; the name check below can still disable it.
                    StartButton.interactable = _selectedMode != null;
                    DifficultyButton.interactable = !HasTutorial;
                    Navigator.UpdateUI();

                    // Turning the tutorial on drops a selected mode that does not allow it, and
                    // the loop below disables the buttons of such modes.
                    if (HasTutorial && _selectedMode != null)
                    {
                        if (!_selectedMode.CanHaveTutorial)
                        {
                            _selectedMode = null;
                        }
                    }

                    if (_modeButtons != null)
                    {
                        foreach (KeyValuePair<DifficultyModeSetting, DifficultyModeButton> pair in _modeButtons)
                        {
                            pair.Value.UpdateUi();
                            pair.Value.Button.interactable = !HasTutorial || pair.Key.CanHaveTutorial;
                        }
                    }


                    // A blank or whitespace-only name keeps Start disabled.
                    if (string.IsNullOrWhiteSpace(NameInputField.text))
                    {
                        StartButton.interactable = false;
                        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                        {
                            NameInputField.text = "XboxTestBuild";
                        }
                    }
                    else
                    {
                        StartButton.interactable = _selectedMode != null;
                    }

                    if (BackButton.Pressed() && !DifficultyPanel.activeInHierarchy)
                    {
                        Show(false);
                    }

                    if (StartButton.Pressed())
                    {
                        // Start does not load the game directly; it plays the intro first.
                        VideoCanvas.ShowIntro();
                    }

                    if (DifficultyButton.Pressed())
                    {
                        ShowDifficultyPanel(!DifficultyPanel.activeInHierarchy);
                    }
                }

            }
        }

        /// <summary>
        /// Each show resets the screen: mode buttons rebuilt, game-mode view active, all difficulty
        /// toggles and cached flags off, default name restored, tutorial from the stored default.
        /// </summary>
        public override void Show(bool show)
        {
            base.Show(show);
            if (show)
            {
                InitChoices();
                GameModePanel.SetActive(true);
                DifficultyPanel.SetActive(false);
                TutorialToggle.Toggle(GameSettings.Instance.TutorialIsDefault);

                NoOnbuDeathToggle.Toggle(false);
                NoVillagerDeathToggle.Toggle(false);
                NoSavesToggle.Toggle(false);

                _selectedMode = null;
                _noOnbuDeathToggled = false;
                _noVillagerDeathToggled = false;
                _noSavesToggled = false;
                NameInputField.SetLocalizedString(LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/NewSave"));

                // Keyboard and mouse users get the name field focused for typing; gamepad users
                // get the navigator instead.
                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse)
                {
                    NameInputField.Select();
                    NameInputField.ActivateInputField();
                    Navigator.enabled = false;
                }
                else
                {
                    Navigator.enabled = true;
                    Navigator.Init();
                }
            }
        }

        /// <summary>
        /// At most one navigator is enabled, and only with a gamepad: the difficulty one while this
        /// view is open, the main one otherwise.
        /// </summary>
        private void ShowDifficultyPanel(bool show)
        {
            GameModePanel.SetActive(!show);
            DifficultyPanel.SetActive(show);

            bool isGamepad = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
            DifficultiesSelector.enabled = show && isGamepad;
            Navigator.enabled = !show && isGamepad;

            // Closing stores the toggle states in the cached flags; opening restores them, so
            // edits persist across open and close.
            if (!show)
            {
                _noOnbuDeathToggled = NoOnbuDeathToggle.IsToggled();
                _noVillagerDeathToggled = NoVillagerDeathToggle.IsToggled();
                _noSavesToggled = NoSavesToggle.IsToggled();
            }
            else
            {
                NoOnbuDeathToggle.Toggle(_noOnbuDeathToggled);
                NoVillagerDeathToggle.Toggle(_noVillagerDeathToggled);
                NoSavesToggle.Toggle(_noSavesToggled);
            }
        }

        public void SelectMode(DifficultyModeSetting mode)
        {
            _selectedMode = mode;
        }

        public bool IsModeSelected(DifficultyModeSetting mode)
        {
            return _selectedMode == mode;
        }

        /// <summary>
        /// With the tutorial on, all three difficulty flags are forced off: a cached no-saves
        /// choice of true still yields NoSaves false.
        /// </summary>
        public void StartNewGame()
        {
            Game.CurrentSaveFile = SaveFileInformation.GenerateNew(NameInputField.text, _selectedMode,
                new DifficultySettings()
                {
                    NoOnbuDeath = !HasTutorial && _noOnbuDeathToggled,
                    NoSaves = !HasTutorial && _noSavesToggled,
                    NoVillagerDeath = !HasTutorial && _noVillagerDeathToggled,
                    HasTutorial = HasTutorial,
                });

            // After the first new game the tutorial no longer starts toggled on.
            GameSettings.Instance.TutorialIsDefault = false;
            SceneManager.LoadScene("Scenes/Main");
        }
    }
}
