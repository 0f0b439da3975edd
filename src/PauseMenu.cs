/*
 * Runs the in-game pause menu. It pauses the game, gates save and load on difficulty and on
 * existing save files, and hosts settings, load and save sub-panels as children. UpdateUi first
 * applies the button states, then acts on presses while CanClose allows it, then updates only the
 * sub-panels that are open. While any sub-panel or the feedback form is open, the menu's own
 * navigator is disabled. When the input device changes, the UI selection is cleared for
 * non-gamepad input.
 */
using Assets.Scripts.Components.StartScreen;
using Assets.Scripts.UI.Components.StartScreen;
using I2.Loc;
using UnityEngine;

public class PauseMenu : PopUpComponent, IParentUi
{
    public ExposedButton ResumeButton;
    public ExposedButton LoadGameButton;
    public ExposedButton SaveGameButton;
    public ExposedButton ExitToMainMenuButton;
    public ExposedButton SettingsButton;
    public ExposedButton FeedbackButton;
    public ExposedButton DiscordButton;

    public SettingsPanel SettingsPanel;
    public LoadGamePanel LoadGamePanel;
    public SaveGamePanel SaveGamePanel;

    /// <summary>
    /// Holds the unscaled time of the last successful show; Resume compares against it.
    /// </summary>
    private float _lastShowTime;
    private InputDeviceType _lastDeviceInputType;

    #region UI

    public override void Init(World world)
    {
        InitPopUp(-1, PopUpWindowOption.Parent | PopUpWindowOption.AutoPause | PopUpWindowOption.AllClosed | PopUpWindowOption.LockAllKeys);
        base.Init(world);
        if (Children == null)
        {
            Children = new System.Collections.Generic.List<CloseableUIComponent>();
        }
        // The list is cleared before the three sub-panels are added, so calling Init again does
        // not register duplicates.
        Children.Clear();

        Children.Add(SettingsPanel);
        Children.Add(LoadGamePanel);
        Children.Add(SaveGamePanel);


        // The menu is hidden before the panels are initialised, so it starts closed with every
        // sub-panel closed too.
        Show(world, false);

        LoadGamePanel.Init(this, true);
        LoadGamePanel.Show(false);

        SaveGamePanel.Init(this, true);
        SaveGamePanel.Show(false);

        SettingsPanel.Init(this);
        SettingsPanel.Init(world);
        SettingsPanel.Show(false);
    }

    public override void UpdateUi(World world)
    {
        base.UpdateUi(world);
        if (IsShown())
        {
            var shouldBeActive = true;

            // On a difficulty with NoSaves, both save and load stay disabled whatever happens
            // below.
            SaveGameButton.interactable = !world.Difficulty.NoSaves;
            LoadGameButton.interactable = !world.Difficulty.NoSaves;

            if (ExitToMainMenuButton.Pressed())
            {
                // A failing autosave is only logged, so leaving for the start screen always goes
                // ahead.
                try
                {
                    SaveSystem.AutoSave();
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
                Game.Data.FirstTimePlaying = false;
                Game.Data.FirstSessionStart = false;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/Startscreen");
            }

            // The &= keeps any NoSaves block and also disables loading when there are no save
            // files.
            LoadGameButton.interactable &= SaveSystem.GetSaveFileCount() > 0;

            if (DiscordButton.Pressed())
            {
                Application.OpenURL("https://discord.gg/exampleinvite");
            }

            // All player actions below are ignored while the base class reports that the popup
            // cannot close.
            if (CanClose())
            {
                if (ResumeButton.Pressed())
                {
                    // Time.unscaledTime does not advance within a frame, so Resume has no effect
                    // in the same frame the menu was shown.
                    if (Time.unscaledTime - _lastShowTime > 0)
                    {
                        Show(world, false);
                    }
                }
                if (LoadGameButton.Pressed())
                {
                    LoadGamePanel.Show(true);
                }
                if (SaveGameButton.Pressed())
                {
                    SaveGamePanel.Show(true);
                }
                if (SettingsButton.Pressed())
                {
                    SettingsPanel.Show(true);
                }

                var userReportPanel = Game.SceneReferences.UIRoot.UserReportPanel;
                // The feedback button and tooltip change only on transitions: they switch to the
                // sending text when a submit starts, and return to enabled with an empty tooltip
                // once it ends.
                if (userReportPanel.IsSubmitting() && FeedbackButton.IsInteractable())
                {
                    FeedbackButton.interactable = false;

                    var feedbackTooltip = FeedbackButton.GetTooltip();
                    if (feedbackTooltip != null)
                    {
                        feedbackTooltip.ShowShortcut = false;
                        feedbackTooltip.SetTooltip(LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Sending"));
                    }
                }
                else if (!userReportPanel.IsSubmitting() && !FeedbackButton.IsInteractable())
                {
                    FeedbackButton.interactable = true;

                    var feedbackTooltip = FeedbackButton.GetTooltip();
                    if (feedbackTooltip != null)
                    {
                        feedbackTooltip.ShowShortcut = false;
                        feedbackTooltip.SetTooltip(string.Empty);
                    }
                }
                if (FeedbackButton.Pressed())
                {
                    Game.SceneReferences.UIRoot.UserReportPanel.ShowFeedbackForm(world);
                }
            }

            // An open feedback form counts as an open child for navigation purposes.
            if (Game.SceneReferences.UIRoot.UserReportPanel.IsShown())
            {
                shouldBeActive = false;
            }

            // Each sub-panel gets UpdateUi only while shown, and any shown panel disables this
            // menu's navigator.
            if (LoadGamePanel.IsShown())
            {
                LoadGamePanel.UpdateUi(world);
                shouldBeActive = false;
            }
            if (SaveGamePanel.IsShown())
            {
                SaveGamePanel.UpdateUi(world);
                shouldBeActive = false;
            }
            if (SettingsPanel.IsShown())
            {
                SettingsPanel.UpdateUi(world);
                shouldBeActive = false;
            }

            Navigator.enabled = shouldBeActive;

            var curInputMode = UISystem.GetCurrentInputDeviceType();
            var lastInputMode = _lastDeviceInputType;
            // Selection is reset only on a device switch, and only when no child panel is open, so
            // an open panel keeps its focus.
            if (lastInputMode != curInputMode)
            {
                _lastDeviceInputType = curInputMode;
                if (!AnyChildOpen())
                {
                    SelectNavigationObject();
                }
            }

            if (curInputMode == InputDeviceType.Gamepad && Navigator != null)
            {
                Navigator.UpdateUI();
            }
        }
    }

    public override void Show(World world, bool show)
    {
        // Repeated calls for the current state return early, so _lastShowTime and the panels are
        // left untouched.
        if (show == IsShown())
        {
            return;
        }

        base.Show(world, show);
        if (show && CanShow())
        {
            _lastShowTime = Time.unscaledTime;
            gameObject.SetActive(true);
        }
        else if (CanClose())
        {
            gameObject.SetActive(false);
            LoadGamePanel.Show(false);
            SaveGamePanel.Show(false);
            SettingsPanel.Show(false);
        }
    }

    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }

    public void RefreshUi()
    {
        // This checks only the save count. While the menu is shown, UpdateUi reapplies the NoSaves
        // rule next frame.
        LoadGameButton.interactable = SaveSystem.GetSaveFileCount() > 0;
    }

    public void ShowLoadingScreen()
    {
        StartCoroutine(UISystem.ShowLoadingScreen(true, true));
    }

    public void SelectNavigationObject()
    {
        // Clearing the selection for mouse or keyboard input leaves no highlighted button; gamepad
        // input keeps its selection.
        if (_lastDeviceInputType != InputDeviceType.Gamepad && UnityEngine.EventSystems.EventSystem.current != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
    }

    #endregion
}
