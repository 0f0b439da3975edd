/*
 * Runs the top bar HUD each frame: view switching, pause and time-scale controls, the settings,
 * glossary and user report buttons, heartbeat and date labels, status effect icons, and four
 * mutually exclusive detail panels (population, upkeep, research, scavenging). Init must run
 * before UpdateUi, since it creates the icon list, clears leftover icons and wires the navigators.
 * UpdateUi reads World state and calls TimeSystem, UISystem and CameraMovementSystem to change it,
 * and each frame passes the toggle state of the four buttons on to the detail displays.
 * UpkeepDetailsDisplay, also here, turns worker count, food stock and upkeep settings into food
 * figures and a food-level arrow sprite.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class TopBarDisplay : UIComponent
{
    public ExposedButton VillageViewButton;
    public ExposedButton MapViewButton;
    public ExposedButton AnimalViewButton;

    public TextMeshProUGUI TimeLabel;
    public TextMeshProUGUI HeartbeatLabel;

    [Header("TimeControls")]
    public TextMeshProUGUI TimeScaleLabel;
    public Image TimeScaleHighlight;
    public ExposedButton PlayButton;
    public Image PlayButtonImage;
    public Sprite PlaySprite;
    public Sprite PauseSprite;
    public ExposedButton FasterButton;
    public ExposedButton ResetSpeedButton;
    public ExposedButton UserReportButton;
          

    public ExposedButton SettingsButton;
    public ExposedButton Glossary;

    public VerticalNavigator Navigator;
    public ExposedButtonListNavigator ToggleButtonNavigator;
    public SelectableNavigator WeatherNavigator;
    public SelectableNavigator StatusEffectNavigator;
    public Image FocusImage;

    float highlightTime = 0.2f;


    [Header("Productivity")]
    public ExposedButton PopulationButton;
    public Image ProductivityIcon;
    public TextMeshProUGUI PopulationText;
    public PopulationDetailsDisplay PopulationDetails;

    [Header("Upkeep")]
    public ExposedButton UpkeepButton;
    public TextMeshProUGUI UpkeepText;
    public UpkeepDetailsDisplay UpkeepDetails;
    public Image FoodArrowIndicator;

    [Header("Biome")]
    public BiomeDetailsDisplay BiomeDetails;


    [Header("StatusEffects")]
    public StatusEffectUi StatusEffectPrefab;
    public Transform StatusEffectParent;

    private List<StatusEffectUi> _effectIcons;

    [Header("Research")]
    public ExposedButton ResearchButton;
    public TextMeshProUGUI ResearchText;
    public ResearchDetailsDisplay ResearchDetails;
    public Image ResearchProgressFill;


    [Header("Scavenging")]
    public ExposedButton ScavengingButton;
    public TextMeshProUGUI ScavengingText;
    public ScavengingDetailsDisplay ScavengingDetails;


    public override void Init(World world)
    {
        // Reset the food timer if we just started
        if (world.Time.Days == 0)
        {
            // On day zero the food consumption statistic starts again from the current worker
            // count, so its figures begin with this run.
            world.Statistics.FoodConsumtionStat.Reset(world.Workers.Count, 0);
        }

        UpkeepDetails.Init(world);
        PopulationDetails.Init(world);
        BiomeDetails.Init(world);
        ResearchDetails.Init(world);

        if (FocusImage != null)
        {
            // A null sprite makes UpdateUi fetch the glyph for the current input device again on
            // its next call.
            FocusImage.sprite = null;
        }

        _effectIcons = new List<StatusEffectUi>();

        // Removes status effect icons already under the parent so that UpdateStatusEffects
        // rebuilds them from the active effects; Unity destroys them at the end of the frame.
        StatusEffectUi[] children = StatusEffectParent.GetComponentsInChildren<StatusEffectUi>();
        foreach (StatusEffectUi child in children)
        {
            Destroy(child.gameObject);
        }

        // Set as the toggle navigator's disabled callback, so that when it is disabled all four
        // detail panels close.
        ToggleButtonNavigator.OnDisabledAction = new System.Action(ResetToggleButtons);

        // The top bar navigator starts off; it is turned on by the ToggleMenu action through
        // ToggleTopBarNavigator.
        Navigator.enabled = false;
        Navigator.Init();
    }

    public override void UpdateUi(World world)
    {
        if (FocusImage != null && FocusImage.sprite == null)
        {
            // Loaded lazily, and again after Init clears it, so the prompt shows the ToggleMenu
            // glyph for the device in use.
            FocusImage.sprite = UISystem.GetDeivceInputGlyph(InputAction.ToggleMenu);
        }

        UpdateViewButtons(world);
        if (PlayButton.Pressed())
        {
            TimeSystem.Pause(world, !TimeSystem.IsPaused(world));
        }

        if (TimeSystem.IsPaused(world))
        {
            PlayButtonImage.sprite = PlaySprite;
        }
        else
        {
            PlayButtonImage.sprite = PauseSprite;
        }
        // Resetting speed also unpauses, so the game always resumes at 1x.
        if (ResetSpeedButton.Pressed() || UISystem.GetButton(InputAction.ResetTime).ReleasedThisFrame())
        {
            TimeSystem.SetTimeScale(world, 1);
            TimeSystem.Pause(world, false);
        }

        if (FasterButton.Pressed())
        {
            var maxSpeed = TimeSystem.GetMaxSpeed();

            if(world.Time.SelectedTimeScale < maxSpeed)
            {
                // Doubles the scale but caps it at the maximum; with a maximum of 3, a press at 2
                // gives min(4, 3) = 3, and a press at the maximum changes nothing but still
                // unpauses.
                TimeSystem.SetTimeScale(world, Mathf.Min(world.Time.SelectedTimeScale * 2, maxSpeed));
            }

            TimeSystem.Pause(world, false);
        }
        else if (UISystem.GetButton(InputAction.IncreaseTime).ReleasedThisFrame())
        {
            TimeScaleHighlight.enabled = true;
            // Unity calls HighlightOnSpeedChange by name after highlightTime (0.2 s), which hides
            // the highlight again; renaming that method would silently break this.
            Invoke("HighlightOnSpeedChange", highlightTime);
            var maxSpeed = TimeSystem.GetMaxSpeed();

            // The key cycles speeds: with a maximum of 8 it goes 1, 2, 4, 8, then back to 2 on
            // keyboard and mouse, or to 1 on a gamepad or when the scale is above the maximum.
            if (world.Time.SelectedTimeScale < maxSpeed)
            {
                TimeSystem.SetTimeScale(world, Mathf.Min(world.Time.SelectedTimeScale * 2, maxSpeed));
            }
            else if (UISystem.GetCurrentInputDeviceType() != InputDeviceType.Gamepad && world.Time.SelectedTimeScale == maxSpeed)
            {
                TimeSystem.SetTimeScale(world, 2);
            }
            else
            {
                TimeSystem.SetTimeScale(world, 1);
            }

            TimeSystem.Pause(world, false);
        }

        if (UISystem.GetButton(InputAction.DecreaseTime).ReleasedThisFrame())
        {
            TimeScaleHighlight.enabled = true;
            Invoke("HighlightOnSpeedChange", highlightTime);
            // The decrease action sets the scale straight to the maximum speed rather than
            // lowering it.
            TimeSystem.SetTimeScale(world, TimeSystem.GetMaxSpeed());
            TimeSystem.Pause(world, false);
        }

        // Opens the pause menu only when it is not already shown; this button never closes it.
        if (SettingsButton.Pressed() && !Game.SceneReferences.UIRoot.PauseMenu.IsShown())
        {
            Game.SceneReferences.UIRoot.PauseMenu.Show(world, true);
        }

        if (!Game.SceneReferences.UIRoot.UIHidden)
        {
            // The glossary button and shortcut toggle the glossary, but only while the UI is not
            // hidden.
            if (Glossary.Pressed() || UISystem.GetButton(InputAction.OpenGlossary).ReleasedThisFrame())
            {
                UISystem.ShowGlossary(world, !Game.SceneReferences.UIRoot.Glossary.IsShown());
            }
        }

        var userReportPanel = Game.SceneReferences.UIRoot.UserReportPanel;
        // Keeps the report button in step with the panel: while a report is being sent the button
        // is disabled and its tooltip shows the sending text, and it is re-enabled with an empty
        // tooltip once sending ends.
        if (userReportPanel.IsSubmitting() && UserReportButton.IsInteractable())
        {
            UserReportButton.interactable = false;
            UITooltip buttonTooltip = UserReportButton.GetTooltip();
            if (buttonTooltip != null)
            {
                buttonTooltip.ShowShortcut = false;
                buttonTooltip.SetTooltip(LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Sending"));
            }
        }
        else if (!userReportPanel.IsSubmitting() && !UserReportButton.IsInteractable())
        {
            UserReportButton.interactable = true;
            UITooltip buttonTooltip = UserReportButton.GetTooltip();
            if (buttonTooltip != null)
            {
                buttonTooltip.ShowShortcut = false;
                buttonTooltip.SetTooltip(string.Empty);
            }

        }

        if (UserReportButton.Pressed())
        {
            if (!userReportPanel.IsShown())
            {
                userReportPanel.Show(world, true);
            }
            else if (userReportPanel.IsShown() && !userReportPanel.IsSubmitting())
            {
                // Returning here skips the heartbeat, time, toggle button and status effect
                // updates for this frame, so a press while typing in either field neither closes
                // the panel nor refreshes the rest of the bar.
                if (userReportPanel.DescriptionInputField.isFocused || userReportPanel.SummaryInputField.isFocused)
                {
                    return;
                }
                userReportPanel.Show(world, false);
            }
        }

        UpdateHeartbeat(world);
        UpdateTimeDisplay(world);
        UpdateToggleButtons(world);
        UpdateStatusEffects(world);
    }

    internal bool HasStatusEffects()
    {
        // True when at least one status effect tooltip is registered with the gamepad navigator.
        return StatusEffectNavigator.Children.Count > 0;
    }

    private void UpdateStatusEffects(World world)
    {
        // Obsolete icons are collected first and removed afterwards, because removing from
        // _effectIcons while looping over it would throw.
        List<StatusEffectUi> obsolete = new List<StatusEffectUi>();
        bool rebuildNavigator = false;
        foreach (var icon in _effectIcons)
        {
            if (!world.StatusEffects.ActiveEffects.Contains(icon.Effect))
            {
                obsolete.Add(icon);
            }
        }

        foreach (var item in obsolete)
        {
            _effectIcons.Remove(item);
            StatusEffectNavigator.Children.Remove(item.GamepadTooltip);
            Destroy(item.gameObject);
            rebuildNavigator = true;
        }

        foreach (var activeEffect in world.StatusEffects.ActiveEffects)
        {
            // Finds the icon by its effect, so an effect listed twice in ActiveEffects shares one
            // icon and gets two updates.
            var icon = _effectIcons.FirstOrDefault(e => e.Effect == activeEffect);
            if (icon == null)
            {
                icon = Instantiate(StatusEffectPrefab, StatusEffectParent);
                icon.Init(world, activeEffect);
                _effectIcons.Add(icon);
                StatusEffectNavigator.Children.Add(icon.GamepadTooltip);
                rebuildNavigator = true;
            }

            icon.UpdateUi(world);
        }

        // The navigator is rebuilt only when icons were added or removed, not on every frame.
        if (rebuildNavigator)
        {
            StatusEffectNavigator.Init();
        }
    }

    private void UpdateViewButtons(World world)
    {
        if (VillageViewButton.Pressed())
        {
            CameraMovementSystem.TransitionTo(world, CameraMode.Strategy);
        }

        if (MapViewButton.Pressed())
        {
            CameraMovementSystem.TransitionTo(world, CameraMode.Overview);
        }

        if (AnimalViewButton.Pressed())
        {
            CameraMovementSystem.TransitionTo(world, CameraMode.Animal);
        }

        // Highlighting follows the target camera mode, so the button shows as selected as soon as
        // a transition starts.
        VillageViewButton.Toggle(world.CameraMovement.TargetCameraMode == CameraMode.Strategy);
        AnimalViewButton.Toggle(world.CameraMovement.TargetCameraMode == CameraMode.Animal);
        MapViewButton.Toggle(world.CameraMovement.TargetCameraMode == CameraMode.Overview);
    }

    private void UpdateToggleButtons(World world)
    {
        // Picks the last setting whose threshold is at or below the true productivity, which
        // assumes ascending thresholds: with thresholds 0, 50 and 80, a productivity of 65 selects
        // the 50 entry. Below every threshold the result is null, an error is logged and the icon
        // stays as it was.
        ProductivityUiSetting producitivtyUiSetting = Game.Settings.UpkeepSettings.ProductivityUiSettings.LastOrDefault(s => s.RequiredProductivity <= world.Productivity.TrueProductivity);
        if (producitivtyUiSetting != null)
        {
            ProductivityIcon.sprite = producitivtyUiSetting.Icon;
        }
        else
        {
            Debug.LogError($"No icon defined for current productivity of {world.Productivity.TrueProductivity}%");
        }

        int totalWorkers = world.LastTotalWorkerCount;
        int idleWorkers = world.LastIdleWorkerCount;

        // Shows total and idle workers, for example 12 total and 3 idle as "12 | 3 Idle" with the
        // translated word.
        HelperMethods.SetLocalizedString(PopulationText, string.Format("{0} | {1} {2}", totalWorkers, idleWorkers, LocalizationManager.GetTranslation("MainScene/TopBar/PopulationDetails/Idle")));
        UpkeepDetails.UpdateFoodAmountIndicator(world, FoodArrowIndicator);

        HelperMethods.SetLocalizedString(UpkeepText, ResourceSystem.GetAvailableResourceGroupAmount(world, Game.Settings.UpkeepSettings.FoodResource.ID).ToString());
        string researchTextTerm = world.Research.CurrentResearch != null ? world.Research.CurrentResearch.GetName() : LocalizationManager.GetTranslation("Research/_Common/ResearchTitle");
        HelperMethods.SetLocalizedString(ResearchText, researchTextTerm);
        // With no current research the bar is empty and the label shows the generic research
        // title.
        ResearchProgressFill.fillAmount = world.Research.CurrentResearch != null  ? world.Research.ResearchPercentage : 0f;

        int totalBuildings = FieldOccupantSystem.GetNumberOfScavengingBuildings(world);
        int idleBuildings = FieldOccupantSystem.GetNumberOfAvailableScavengingSquads(world);
        // Shown as available squads over scavenging buildings, for example "2/5".
        ScavengingText.text = $"{idleBuildings}/{totalBuildings}";

        if (UISystem.GetButton(InputAction.ToggleMenu).ReleasedThisFrame())
        {
            ToggleTopBarNavigator(world);
        }

        // On a gamepad the navigator is updated every frame; on any other device an enabled
        // navigator is switched off, which also turns off the settings action maps.
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            Navigator.UpdateUI();
        }
        else if (Navigator.enabled)
        {
            SelectTopBar(world, false);
        }

        
        // The menu prompt glyph appears only on a gamepad while the top bar navigator is closed.
        FocusImage?.gameObject.SetActive(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && !Navigator.enabled);

        if (PopulationButton.Pressed())
        {
            ToggleButtons(PopulationButton);
        }

        if (UpkeepButton.Pressed())
        {
            ToggleButtons(UpkeepButton);
        }

        if (ResearchButton.Pressed())
        {
            ToggleButtons(ResearchButton);
        }

        if (ScavengingButton.Pressed())
        {
            ToggleButtons(ScavengingButton);
        }

        // Because of the AND, this can only clear CanShowPauseMenu, never set it, so an open
        // detail panel keeps the pause menu from opening this frame.
        world.Input.CanShowPauseMenu = world.Input.CanShowPauseMenu && 
            !PopulationButton.IsToggled() && 
            !UpkeepButton.IsToggled() && 
            !ResearchButton.IsToggled() && 
            !ScavengingButton.IsToggled();

        if (UISystem.GetButton(InputAction.Close).ReleasedThisFrame(false))
        {
            ResetToggleButtons();
            if (Navigator.enabled)
            {
                SelectTopBar(world, false);
            }
        }


        // Visibility comes from the toggle state on every frame; each display's UpdateUi then
        // skips work while hidden.
        UpkeepDetails.Show(UpkeepButton.IsToggled());
        ResearchDetails.Show(ResearchButton.IsToggled());
        PopulationDetails.Show(PopulationButton.IsToggled());
        ScavengingDetails.Show(ScavengingButton.IsToggled());

        UpkeepDetails.UpdateUi(world);
        BiomeDetails.UpdateUi(world);
        ResearchDetails.UpdateUi(world);
        PopulationDetails.UpdateUi(world);
        ScavengingDetails.UpdateUi(world);
    }

    /// <summary>
    /// Clears the toggle of every button the toggle navigator holds, which closes their panels on
    /// the next update.
    /// </summary>
    private void ResetToggleButtons()
    {
        foreach (ExposedButton b in ToggleButtonNavigator.Children)
        {
            b.Toggle(false);
        }
    }

    public void ToggleTopBarNavigator(World world)
    {
        // Flips the state from the toggle navigator's enabled flag and passes it to SelectTopBar,
        // which sets Navigator and the settings action maps.
        SelectTopBar(world, !ToggleButtonNavigator.enabled);
    }

    public void SelectTopBar(World world, bool enable)
    {
        UISystem.EnableSettingsActionMaps(world, enable);
        Navigator.enabled = enable;
    }

    private void ToggleButtons(ExposedButton pressed)
    {
        // The state is read before all four buttons are cleared, so pressing the open button
        // closes it and pressing another switches the single open panel to that one.
        var show = !pressed.IsToggled();
        PopulationButton.Toggle(false);
        UpkeepButton.Toggle(false);
        ResearchButton.Toggle(false);
        ScavengingButton.Toggle(false);

        pressed.Toggle(show);
    }

    private void UpdateHeartbeat(World world)
    {
        var translation = LocalizationManager.GetTranslation("Common/Time/BeatPerMinuteUnit");
        // Inserts the heartbeat with one decimal place, 72.46 becoming "72.5", then adjusts the
        // text for right-to-left languages.
        LocalizationManager.ApplyLocalizationParams(ref translation, "Value", world.Animal.Stats[AnimalSystem.Heartbeat].ToString("#0.0"));
        translation = LocalizationManager.FixRTL_IfNeeded(translation);
        HeartbeatLabel.text = translation;
    }

    private void UpdateTimeDisplay(World world)
    {
        TimeLabel.text = TimeSystem.GetDateString(world.Time.Time);
        // Shows the selected scale with an x suffix, for example "2x", even while paused.
        TimeScaleLabel.text = string.Format("{0}x", world.Time.SelectedTimeScale);
    }

    void HighlightOnSpeedChange()
    {
        // Called through Invoke to hide the time-scale highlight 0.2 seconds after the speed
        // changed.
        TimeScaleHighlight.enabled = false;
    }

    /// <summary>
    /// Builds a resized copy of source by sampling it bilinearly; the result has mipmaps and the
    /// source format, and the source must be readable for GetPixelBilinear.
    /// </summary>
    private static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
        // Pixels are read from the new texture only to get an array of targetWidth × targetHeight
        // entries to fill.
        Color[] rpixels = result.GetPixels(0);
        // Both factors reduce to 1 / target size, which maps each target pixel to a normalized
        // source coordinate.
        float incX = (1.0f / source.width) * ((float)source.width / targetWidth);
        float incY = (1.0f / source.height) * ((float)source.height / targetHeight);
        for (int px = 0; px < rpixels.Length; px++)
        {
            // The index is split into column and row; with a target width of 4, index 6 is column
            // 2 and row 1, sampled at u = 0.5 and v = 1 / targetHeight.
            rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth), incY * Mathf.Floor(px / targetWidth));
        }
        result.SetPixels(rpixels, 0);
        result.Apply();
        return result;
    }
}

/// <summary>
/// Detail panel for food: totals, raw and processed stock, daily consumption and production, and
/// the date food runs out; it also chooses the food-level arrow sprite for the top bar.
/// </summary>
public class UpkeepDetailsDisplay : UIComponent
{
    public TextMeshProUGUI TotalFoodLabel;
    public TextMeshProUGUI RawFoodLabel;
    public TextMeshProUGUI ProcessedFoodLabel;
    public TextMeshProUGUI ConsumptionLabel;
    public TextMeshProUGUI IntervalLabel;
    public TextMeshProUGUI ProductionLabel;
    public TextMeshProUGUI FoodLastsLabel;

    public Image FoodArrowIndicator;

    public Sprite NoFoodSprite;
    public Sprite StarvingSprite;
    public Sprite HungrySprite;
    public Sprite NormalSprite;
    public Sprite EnoughSprite;
    public Sprite LavishSprite;
    public Sprite OverflowingSprite;


    bool _isShown;

    /// <summary>
    /// Also refreshes the upkeep interval label, which depends only on settings and so is not set
    /// every frame.
    /// </summary>
    public void Show(bool show)
    {
        _isShown = show;
        gameObject.SetActive(show);
        IntervalLabel.text = TimeSystem.GetTimeString(Game.Settings.UpkeepSettings.UpkeepIntervalInSeconds);
    }

    public override void UpdateUi(World world)
    {
        // Nothing is computed while hidden; TopBarDisplay calls Show before UpdateUi each frame.
        if (!_isShown)
        {
            return;
        }
        var settings = Game.Settings;
        // Food eaten per day: workers × upkeep per worker × upkeeps per day; with 10 workers, 2
        // per worker, a 600 s day and a 300 s interval this gives 10 × 2 × 2 = 40.
        float consumedFood = (float)world.LastTotalWorkerCount * settings.UpkeepSettings.FoodUpkeepPerWorker * (settings.SecondsPerDay / settings.UpkeepSettings.UpkeepIntervalInSeconds);
        int cookedFood = ResourceSystem.GetAvailableResourceGroupAmount(world, Game.Settings.UpkeepSettings.ProcessedFoodResource.ID);
        int rawFood = ResourceSystem.GetAvailableResourceGroupAmount(world, Game.Settings.UpkeepSettings.RawFoodResource.ID);
        float foodProduction = world.Statistics.FoodProductionStat.Sum;

        TotalFoodLabel.text = world.LastFoodAmount.ToString();
        RawFoodLabel.text = rawFood.ToString();
        ProcessedFoodLabel.text = cookedFood.ToString();
        ConsumptionLabel.text = consumedFood.ToString("F0");
        ProductionLabel.text = foodProduction.ToString("F0");


        // The stock divided by daily use gives days left, converted to seconds and added to the
        // current time; 100 food at 40 a day is 2.5 days, so now plus 2.5 × SecondsPerDay.
        FoodLastsLabel.text = TimeSystem.GetDateString(world.Time.Time + Game.Settings.SecondsPerDay * (world.LastFoodAmount / consumedFood));
    }
    public override void Init(World world)
    {
        _isShown = false;
    }

    public void UpdateFoodAmountIndicator(World world, Image image)
    {
        // Uses the live worker count, where UpdateUi uses LastTotalWorkerCount.
        float consumedFood = world.Workers.Count * Game.Settings.UpkeepSettings.FoodUpkeepPerWorker * (Game.Settings.SecondsPerDay / Game.Settings.UpkeepSettings.UpkeepIntervalInSeconds);
        float daysFoodWouldLast = world.LastFoodAmount / consumedFood;
        float direction = Mathf.Sign(daysFoodWouldLast - 1);
        // Days of food choose a band, and whether it lies above or below one day chooses the
        // sprite: 3 or more is overflowing, 0.3 or less is no food, 2.5 is lavish, 0.5 starving,
        // 1.5 enough, 0.7 hungry and 0.95 normal. With no workers the ratio is infinite and shows
        // overflowing, or NaN with no food, which fails every test and shows normal.
        if(daysFoodWouldLast >= 3 || daysFoodWouldLast <= 0.3)
        {
            image.sprite = direction > 0 ? OverflowingSprite : NoFoodSprite;
        }
        else if (daysFoodWouldLast >= 2 || (daysFoodWouldLast > 0.3 && daysFoodWouldLast <=0.6))
        {
            image.sprite = direction > 0 ? LavishSprite : StarvingSprite;
        }
        else if (daysFoodWouldLast > 1 || daysFoodWouldLast < 0.9)
        {
            image.sprite = direction > 0 ? EnoughSprite : HungrySprite;
        }
        else
        {
            image.sprite = NormalSprite;
        }

        // Sprites can differ in size, so the image is resized to the chosen sprite's pixel size.
        image.SetNativeSize();
    }
}
