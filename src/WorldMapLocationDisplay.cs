/*
 * Drives the world-map side panel that describes the selected map location, and only updates it in
 * overview camera mode. UpdateUi runs each frame: it decides visibility through IsShown, then
 * refreshes the labels, the waypoint direction controls and the scavenging mission controls, in
 * that order. With keyboard and mouse the panel follows the map selection directly. With a gamepad
 * the player must focus the panel with RB or LB, and SetFocus then captures the selection, enables
 * the navigator and border, and switches the interaction mode. _selectedLocation is the shared
 * state: each sub-update returns early while it is null, and unfocusing clears it.
 */
using System;
using System.Linq;
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WorldMapLocationDisplay : CloseableUIComponent
{
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI DescriptionLabel;

    [Space] public ProgressBar ProgressBar;
    public ExposedButton StartExpeditionButton;

    public ExposedButton OpenDecisionButton;
    public Image DecisionTimer;
    public GameObject CantStartButtonBlank;
    public TextMeshProUGUI ButtonBlankLabel;

    [Space] public GameObject ScavengingDetails;

    public TextMeshProUGUI DurationLabel;

    [Space] public GameObject NoScavengingPanel;

    public GameObject NotYetScavengedPanel;

    [Space] public DirectionCommandButton DirectionButton;

    public Transform DirectionTransform;

    [Space] public VerticalNavigator Navigator;

    public Image FocusBorder;

    /// <summary>
    /// Location the panel describes. With keyboard and mouse it mirrors the map selection; with a
    /// gamepad it is non-null only while the panel is focused.
    /// </summary>
    private WorldMapModel _selectedLocation;

    /// <summary>
    /// Set by SetFocus so that UpdateSelectedLocation refreshes the labels even when
    /// _selectedLocation already equals the map selection. It is cleared once a location has been
    /// applied.
    /// </summary>
    private bool _needsSelection;

    /// <summary>
    /// Starts unfocused: the border is hidden and the navigator is initialized but disabled, before
    /// Show is called with false.
    /// </summary>
    public override void Init(World world)
    {
        if (FocusBorder != null)
        {
            FocusBorder.gameObject.SetActive(false);
        }

        if (Navigator != null)
        {
            Navigator.enabled = false;
            Navigator.Init();
        }

        DirectionButton.Init(world);
        Show(world, false);
    }

    /// <summary>
    /// Requires overview camera mode, a closed pause menu, and a selected map object other than the
    /// player's own. Gamepad users also need a focused location, so for them the panel stays hidden
    /// until they focus it.
    /// </summary>
    public bool IsShown(World world)
    {
        bool showWithNoKeyboardPress =
            UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse ||
            _selectedLocation != null;
        return world.CameraMovement.CameraMode == CameraMode.Overview &&
            !Game.SceneReferences.UIRoot.PauseMenu.IsShown() &&
            world.WorldMap.SelectedObject != null &&
            world.WorldMap.SelectedObject != world.WorldMap.PlayerModel &&
            showWithNoKeyboardPress;
    }

    /// <summary>
    /// Focus is read from the navigator's enabled flag, which SetFocus sets from whether
    /// _selectedLocation is non-null.
    /// </summary>
    public bool IsFocused()
    {
        return Navigator.enabled;
    }

    public override void UpdateUi(World world)
    {
        // Outside overview mode nothing is touched, so the panel's active state and selection
        // carry over from the last overview frame.
        if (world.CameraMovement.CameraMode != CameraMode.Overview)
        {
            return;
        }

        // Reset each frame to the poll-running check. UpdateWayPoint may set it to true later in
        // the frame when a direction button is hovered.
        world.WorldMap.IsHoveringPath = UISystem.IsTwitchPollRuning();

        // Gamepad shortcut: releasing RB while unfocused, with no other menu open, focuses the
        // panel. This runs before visibility is computed, so focusing can make IsShown true in the
        // same frame.
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad &&
            _selectedLocation == null &&
            !UISystem.IsAnotherMenuOpen(null,world) &&
            UISystem.GetButton(GameActions.Action.UI_Subaction_RB).ReleasedThisFrame())
        {
            SetFocus(world, true);
        }

        bool isShown = IsShown(world);
        gameObject.SetActive(isShown);
        if (!isShown)
        {
            // While the panel is hidden, keyboard and mouse keep tracking the map selection, but a
            // gamepad drops it so the panel must be focused again.
            _selectedLocation = UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse ?
                world.WorldMap.SelectedObject : null;
            return;
        }


        // The selection step runs first so that the waypoint and scavenging updates see this
        // frame's _selectedLocation.
        Navigator.UpdateUI();
        UpdateSelectedLocation(world);
        UpdateWayPoint(world);
        UpdateScavengingLocation(world);
    }

    /// <summary>
    /// Focusing captures the map selection unless it is the player model. Unfocusing gives the
    /// location back to the map selection for a gamepad, or clears the map selection for keyboard
    /// and mouse. Focus is then derived from whether _selectedLocation ended up non-null, so
    /// focusing while the player is selected leaves the panel unfocused.
    /// </summary>
    public void SetFocus(World world, bool focus)
    {
        _needsSelection = focus;

        if (focus)
        {
            if (world.WorldMap.SelectedObject != world.WorldMap.PlayerModel)
            {
                _selectedLocation = world.WorldMap.SelectedObject;
            }
        }
        else
        {
            world.WorldMap.SelectedObject = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad
                ? _selectedLocation
                : null;
            _selectedLocation = null;
        }

        // The action maps, navigator, border and interaction mode are all set from this one flag.
        bool isFocused = _selectedLocation != null;
        UISystem.EnableSettingsActionMaps(world, isFocused, this);
        Navigator.enabled = isFocused;
        FocusBorder.gameObject.SetActive(isFocused);

        // The interaction mode is only switched in overview mode, so other camera modes keep their
        // own interaction mode.
        if (world.CameraMovement.CameraMode == CameraMode.Overview)
        {
            world.StateManager.ChangeInteractionMode(
                world, isFocused ? InteractionMode.UI_WorldMapLocation : InteractionMode.Standard);
        }
    }

    /// <summary>
    /// Handles Back to unfocus and LB to focus, and rewrites the title and description when the
    /// shown location differs from the map selection or a refresh is pending.
    /// </summary>
    private void UpdateSelectedLocation(World world)
    {
        // Back is handled first. With a gamepad, SetFocus(false) copies the old location into the
        // map selection and nulls _selectedLocation, so the block below finds nothing to relabel
        // unless LB refocuses.
        if (_selectedLocation != null &&
            UISystem.GetButton(GameActions.Action.Menu_Back).ReleasedThisFrame())
        {
            SetFocus(world, false);
        }

        if (_selectedLocation != world.WorldMap.SelectedObject || _needsSelection)
        {
            // Keyboard and mouse simply follow the map selection. With a gamepad the location only
            // changes through LB, and only while unfocused.
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse)
            {
                _selectedLocation = world.WorldMap.SelectedObject;
            }
            else if (_selectedLocation == null &&
                     UISystem.GetButton(GameActions.Action.Menu_LB).ReleasedThisFrame())
            {
                SetFocus(world, true);
            }

            // _needsSelection is cleared only once a location exists, so a pending refresh
            // survives frames where nothing is selected.
            if (_selectedLocation != null)
            {
                _needsSelection = false;
                // Labels come from the location setting first, then the event setting, and
                // otherwise a generic crossroad title for waypoints. Waypoint descriptions are
                // filled in by UpdateWayPoint.
                if (_selectedLocation.LocationSetting != null)
                {
                    HelperMethods.SetLocalizedString(
                        TitleLabel,
                        _selectedLocation.LocationSetting.Name.ToString());
                    HelperMethods.SetLocalizedString(
                        DescriptionLabel,
                        _selectedLocation.LocationSetting.Description.ToString());
                }
                else if (_selectedLocation.EventSetting != null)
                {
                    HelperMethods.SetLocalizedString(
                        TitleLabel,
                        _selectedLocation.EventSetting.Name.ToString());
                    HelperMethods.SetLocalizedString(
                        DescriptionLabel,
                        _selectedLocation.EventSetting.Description.ToString());
                }
                else if (_selectedLocation.IsWaypoint)
                {
                    HelperMethods.SetLocalizedString(TitleLabel, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Crossroad"));
                }
            }
        }
    }

    /// <summary>
    /// Only locations that have both a location setting and a tile get scavenging controls; any
    /// other location hides every scavenging widget. For eligible locations the panel shows either
    /// a running mission, a pending postponable decision, or the start controls.
    /// </summary>
    private void UpdateScavengingLocation(World world)
    {
        if (_selectedLocation == null)
        {
            return;
        }

        if (_selectedLocation.LocationSetting != null && _selectedLocation.Tile != null)
        {
            // NoScavengingPanel appears when no scavenging building exists at all. The other
            // widgets start hidden here and are re-enabled by the state branches below.
            bool hasScavengingBuilding = FieldOccupantSystem.GetScavengingBuildings(world).Count > 0;

            ScavengingDetails.SetActive(false);
            OpenDecisionButton.SetActive(false);
            NoScavengingPanel.SetActive(!hasScavengingBuilding);
            NotYetScavengedPanel.SetActive(false);

            // The mission is looked up by the tile's MissionId. Its duration depends on the
            // location's world position and is written in every state.
            ScavengingMission mission = Game.Settings.ScavengingMissions[_selectedLocation.Tile.MissionId];

            float time = FieldOccupantSystem.CalculateMissionDuration(world, mission, _selectedLocation.transform.position);
            DurationLabel.text = TimeSystem.GetTimeString(time);

            if (_selectedLocation.Tile.MissionStarted)
            {
                StartExpeditionButton.SetActive(false);
                CantStartButtonBlank.SetActive(false);
                FieldOccupantID buildingId = _selectedLocation.Tile.ScavengingBuilding;
                float missionProgress = FieldOccupantSystem.GetScavengingProgress(world, buildingId);

                // A negative progress hides both the bar and the decision button.
                if (missionProgress >= 0.0f)
                {
                    ProgressBar.gameObject.SetActive(true);

                    string preText = LocalizationManager.GetTermTranslation("Enums/WorkType/Scavenging");
                    // Exactly 0 shows the forming-party label, and higher values show the
                    // scavenging label.
                    if (missionProgress <= 0)
					{
                        preText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/FormingParty");
					}

                    // At progress 1 or more, with an enabled and postponable decision, the
                    // decision button replaces the progress bar.
                    if (missionProgress >= 1.0f && mission.Outcome.Decision.Enabled &&
                        mission.Outcome.Decision.Postponable)
                    {
                        ProgressBar.gameObject.SetActive(false);
                        OpenDecisionButton.SetActive(true);

                        GlobalEventData ed = world.GlobalEvents.ActiveEvents.FirstOrDefault(
                            ed => ed.ScavengingBuildingId == buildingId);

                        if (ed != null)
                        {
                            // The timer fill is the fraction of DecisionDuration still left since
                            // the event started, clamped at 0. For example, a duration of 100 with
                            // 25 elapsed gives a fill of 0.75.
                            float remaining = (float) (1.0 - (world.Time.Time - ed.StartTime) /
                                                       mission.Outcome.Decision.DecisionDuration);
                            DecisionTimer.fillAmount = Mathf.Max(remaining, 0.0f);


                            // Pressing the button clears the map selection and opens the decision
                            // panel for the matching active event, if one is found.
                            if (OpenDecisionButton.Pressed())
                            {
                                GlobalEventData eventData = world.GlobalEvents.ActiveEvents.FirstOrDefault(
                                    c => c.ScavengingBuildingId == buildingId.ID);
                                if (eventData != null)
                                {
                                    world.WorldMap.SelectedObject = null;
                                    UISystem.ShowDecisionPanel(world, eventData);
                                }
                            }
                        }
                    }

                    // Progress is shown out of 100 and truncated, so 0.427 becomes 42.
                    ProgressBar.UpdateUi(preText,100, (int)(missionProgress * 100.0f));
                }
                else
                {
                    OpenDecisionButton.SetActive(false);
                    ProgressBar.gameObject.SetActive(false);
                }
            }
            else
            {
                ProgressBar.gameObject.SetActive(false);
                OpenDecisionButton.SetActive(false);
                bool isScavengingSquadAvailable
                    = FieldOccupantSystem.GetNumberOfAvailableScavengingSquads(world) > 0;
                // A mission can only start on a tile that has never been visited, that is, when
                // TimesVisited is 0.
                bool canStart = _selectedLocation.Tile.TimesVisited < 1;
                ScavengingDetails.SetActive(isScavengingSquadAvailable && canStart);
                StartExpeditionButton.SetActive(isScavengingSquadAvailable && canStart);

                // The blank placeholder takes the button's place when starting isn't possible. Its
                // label prefers the already-scavenged text over no-party-available when both
                // apply.
                CantStartButtonBlank.SetActive(!isScavengingSquadAvailable || !canStart);
                HelperMethods.SetLocalizedString(
                    ButtonBlankLabel,
					!canStart ? LocalizationManager.GetTermTranslation("MainScene/Scavenging/AlreadyScavenged")
                        : LocalizationManager.GetTermTranslation("MainScene/Scavenging/NoPartyAvailable"));

                // The tile state is checked again before the squad chosen for this mission is
                // sent. The panel then switches at once to a forming-party bar at 0 and returns
                // the interaction mode to Standard.
                if (StartExpeditionButton.Pressed() && _selectedLocation.LocationSetting != null &&
                    _selectedLocation.Tile != null &&
                    !_selectedLocation.Tile.MissionStarted)
                {
                    FieldOccupantID building=FieldOccupantSystem.GetAvailableScavengingSquad(world, mission);
                    _selectedLocation.Tile.StartMission(world, building);
                    
                    
                    StartExpeditionButton.SetActive(false);
                    ProgressBar.gameObject.SetActive(true);
                    ProgressBar.UpdateUi(LocalizationManager.GetTermTranslation("MainScene/Scavenging/FormingParty"),100,0);
                    world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
                }
            }
        }
        else
        {
            CantStartButtonBlank.SetActive(false);
            ScavengingDetails.SetActive(false);
            NoScavengingPanel.SetActive(false);
            NotYetScavengedPanel.SetActive(false);
            StartExpeditionButton.SetActive(false);
            OpenDecisionButton.SetActive(false);
            ProgressBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// For waypoints, direction controls appear only on the map's NextWaypoint model when a horn
    /// tower exists that is both interactable and active. Otherwise the description says what is
    /// missing, and earlier waypoints show the past-decision text.
    /// </summary>
    private void UpdateWayPoint(World world)
    {
        if (_selectedLocation == null)
        {
            return;
        }

        if (_selectedLocation.IsWaypoint)
        {
            // The description is cleared first, so it stays empty when the tower is usable but
            // neither path text below applies.
            HelperMethods.SetLocalizedString(DescriptionLabel, "");
            bool locationHasTowerInIt =
                WorldUtil.HasOccupant(world, BuildingFunction.HornTower, out bool isInteractable,
                    out bool isActive);
            if (_selectedLocation == world.WorldMap.NextWaypoint.Model)
            {
                DirectionTransform.gameObject.SetActive(locationHasTowerInIt && isInteractable && isActive);
                if (locationHasTowerInIt && isInteractable && isActive)
                {
                    DirectionButton.UpdateUi(world,Array.Empty<ResourceAggregator>()); 

                    // A chosen future path takes priority over the OnbuDecides text.
                    if (world.WorldMap.IsFuturePathSelected)
                    {
                        HelperMethods.SetLocalizedString(
                            DescriptionLabel,
                            LocalizationManager.GetTermTranslation("MainScene/Scavenging/ChoosePath"));
                    }
                    else if(DirectionButton.OnbuDecides())
					{
                        HelperMethods.SetLocalizedString(
                            DescriptionLabel,
                            LocalizationManager.GetTermTranslation("MainScene/Scavenging/OnbuChoosePath"));
                    }
                }
                else if(!locationHasTowerInIt)
                {
                    HelperMethods.SetLocalizedString(
                        DescriptionLabel,
                        LocalizationManager.GetTermTranslation("MainScene/Scavenging/BuildHornTower"));
                }
				else
				{
                    HelperMethods.SetLocalizedString(
                        DescriptionLabel,
                        LocalizationManager.GetTermTranslation("MainScene/Scavenging/ActivateTower"));
                }

                // The toggles mirror the chosen path: the top path lights Button and the other
                // lights SouthButton. With no choice made, both are off.
                if (world.WorldMap.IsFuturePathSelected)
                {
                    DirectionButton.Button.Toggle(world.WorldMap.IsTopPathSelected);
                    DirectionButton.SouthButton.Toggle(!world.WorldMap.IsTopPathSelected);
                }
                else
                {
                    DirectionButton.Button.Toggle(false);
                    DirectionButton.SouthButton.Toggle(false);
                }

                // Hovering a direction button previews that path on the map, overriding the reset
                // done earlier in UpdateUi this frame.
                if (DirectionButton.Button.IsHover())
                {
                    world.WorldMap.IsHoveringPath = true;
                    world.WorldMap.IsHoveringTopPath = true;
                }


                if (DirectionButton.SouthButton.IsHover())
                {
                    world.WorldMap.IsHoveringPath = true;
                    world.WorldMap.IsHoveringTopPath = false;
                }
            }
            else
            {
                HelperMethods.SetLocalizedString(DescriptionLabel,
                    LocalizationManager.GetTermTranslation("MainScene/Scavenging/PastDecision"));
                DirectionTransform.gameObject.SetActive(false);
            }
        }
        else
        {
            // Locations that are not waypoints never show the direction controls.
            DirectionTransform.gameObject.SetActive(false);
        }
    }
}
