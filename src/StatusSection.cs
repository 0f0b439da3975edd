/*
 * Drives the status buttons for buildings, harvestable plants and resource stacks. The buttons are
 * disable, priority, deconstruct, collect, cancel and rebuild. Each UpdateUi decides which buttons
 * are visible and usable from occupant type and state, then handles mouse presses and bound
 * controller actions, plays a sound and calls the matching FieldOccupantSystem or occupant method.
 * The tooltip callback set in Init reads _occupant, which ShouldBeVisible stores, so the tooltip
 * follows the occupant last accepted there. Error icons are refreshed last in every update.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class StatusSection : DetailDisplaySectionOccupant
{
    public ExposedButton DisableButton;
    public ExposedButton PriorityHighButton;
    public ExposedButton PriorityMiddleButton;
    public ExposedButton PriorityLowButton;
    public ExposedButton DeconstructButton;
    public ExposedButton CollectButton;
    public ExposedButton CancelButton;
    public ExposedButton RebuildButton;

    public Transform StatusIconsList;
    public StatusIcon StatusIconPrefab;

    public TranslationTerm DisabledTerm;
    public TranslationTerm EnabledTerm;

    private Dictionary<ErrorMessage, StatusIcon> _statusIcons;

    public GameObject WarningsBackground;

    private bool _isBuilding;
    private bool _isPlant;
    /// <summary>
    /// Taken from the navigator's child count on the first Init only, since later calls see a
    /// non-zero value and skip it.
    /// </summary>
    int fixedInteractionCount;

    private FieldOccupant _occupant;
    /// <summary>
    /// _isBuilding and _isPlant must be set before the UpdateUi call, because it reads them to
    /// choose button visibility.
    /// </summary>
    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);

        _isBuilding = occupant.Settings.Type == OccupantType.Building;
        _isPlant = occupant.Settings.Type == OccupantType.Plant;

        if (fixedInteractionCount==0)
        {
            fixedInteractionCount = Navigator.Children.Count;
        }

        UpdateUi(world, occupant);
        DisableButton.Toggle(occupant.Disabled);
        TogglePriorityButtons(occupant);

        var tooltip = DisableButton.GetTooltip();
        if (tooltip != null)
        {
            // The callback runs when the tooltip is requested, so it reflects the disabled state
            // at that moment rather than at Init.
            tooltip.TooltipRequested = (ts) => 
            {
                SetDisableToolTipString(ts); 
            };
        } 
    }

    /// <summary>
    /// Priority 3 is high, 2 middle and 1 low; at 0 no button is toggled.
    /// </summary>
    unsafe void TogglePriorityButtons(FieldOccupant occupant)
    {
        PriorityHighButton.Toggle(occupant.Cold->Priority == 3);
        PriorityMiddleButton.Toggle(occupant.Cold->Priority == 2);
        PriorityLowButton.Toggle(occupant.Cold->Priority == 1);
    }

    void SetDisableToolTipString(UITooltip tooltip)
    {
        // The text names the action the button performs: a disabled occupant shows the enable
        // term.
        tooltip.SetTooltip(_occupant.Disabled ? EnabledTerm.ToString() : DisabledTerm.ToString());
    }

    List<ErrorMessage> current = new List<ErrorMessage>( );
    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building ||
            (occupant.Settings.Type == OccupantType.Plant && occupant.Settings.Plant.HasFunction(PlantFunction.Harvested)) ||
            occupant.Settings.Type == OccupantType.ResourceStack)
        {
            _occupant = occupant;
            return true;
        }

        return false;
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        var audioSettings = Game.Settings.AudioSettings;
        var pos = occupant.Position.ToWorldPosition;

        DisableButton.Toggle(occupant.Disabled);
        // The disable button stays visible during a mission but cannot be used; the next line
        // hides it entirely for occupants that cannot be disabled.
        DisableButton.interactable = !FieldOccupantUtil.IsOnMission(occupant) && occupant.CanBeDisabled();

        TogglePriorityButtons(occupant);

        DisableButton.SetActive(occupant.CanBeDisabled());
        DeconstructButton.SetActive(_isBuilding && (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Damaged));
        DeconstructButton.interactable = !FieldOccupantUtil.IsOnMission(occupant);

        CollectButton.SetActive(_isPlant && !occupant.Cold->MarkedForCollection);
        CollectButton.interactable = !occupant.Cold->CollectionJobTaken;

        PriorityHighButton.SetActive(FieldOccupantUtil.UsesPriority(occupant));
        PriorityMiddleButton.SetActive(FieldOccupantUtil.UsesPriority(occupant));
        PriorityLowButton.SetActive(FieldOccupantUtil.UsesPriority(occupant));

        // Cancel applies to plants marked for collection and to buildings still in deconstruction,
        // construction, blueprint or site cleanup.
        CancelButton.SetActive((_isPlant && occupant.Cold->MarkedForCollection) || (_isBuilding && (occupant.State == FieldOccupantState.Deconstruction
                                   || occupant.State == FieldOccupantState.Construction
                                   || occupant.State == FieldOccupantState.Blueprint
                                   || occupant.State == FieldOccupantState.CleanConstructionSite)));

        RebuildButton.SetActive(_isBuilding && occupant.State == FieldOccupantState.Damaged);

        WarningsBackground.SetActive(_isBuilding);

        // The controller Decline action only counts while the button is interactable, so it is
        // ignored during missions.
        if (DisableButton.Pressed() || (DisableButton.interactable && UISystem.GetButton(BoundAction.Decline).ReleasedThisFrame()))
        {
            // oldState is the toggle before flipping. It is passed to EnableOccupant, and it picks
            // the sound: true means the occupant was disabled and plays the enable sound.
            var oldState = DisableButton.IsToggled();
            DisableButton.Toggle(!DisableButton.IsToggled());
            FieldOccupantSystem.EnableOccupant(world, occupant, oldState);

            AudioSystem.PlaySoundEffect(oldState ? audioSettings.EnableBuildingSound : audioSettings.DisableBuildingSound, pos);
        }

        // Controller actions for the following buttons require the button to be active and
        // interactable, so a hidden button cannot be triggered from the pad.
        if (DeconstructButton.Pressed() || (DeconstructButton.isActiveAndEnabled && DeconstructButton.interactable && UISystem.GetButton(BoundAction.Back).ReleasedThisFrame()))
        {
            FieldOccupantSystem.DestroyBuilding(world, occupant);

            AudioSystem.PlaySoundEffect(audioSettings.BuildingDeconstructionSound, pos);
        }

        if (CollectButton.Pressed() || (CollectButton.isActiveAndEnabled && CollectButton.interactable && UISystem.GetButton(BoundAction.Harvest).ReleasedThisFrame()))
        {
            FieldOccupantSystem.MarkForCollection(world, occupant);

            AudioSystem.PlaySoundEffect(audioSettings.HarvestSelectSound, pos);
        }

        if (CancelButton.Pressed() || (CancelButton.isActiveAndEnabled && CancelButton.interactable && UISystem.GetButton(BoundAction.UnSelect).ReleasedThisFrame()))
        {
            // The same Cancel action means different things: buildings cancel construction, plants
            // drop the collection mark.
            if (_isBuilding)
            {
                FieldOccupantSystem.CancelConstruction(world, occupant);
            }
            else
            {
                FieldOccupantSystem.MarkForCollection(world, occupant, false);
            }

            AudioSystem.PlaySoundEffect(audioSettings.CancelSound, pos);
        }

        // A mouse press only counts for buildings, while the FetchResources action needs just an
        // active button; the occupant moves to the MaterialGather state.
        if ((_isBuilding && RebuildButton.Pressed()) || (RebuildButton.isActiveAndEnabled && UISystem.GetButton(BoundAction.FetchResources).ReleasedThisFrame()))
        {
            AudioSystem.PlaySoundEffect(audioSettings.RepairBuildingSound, pos);

            FieldOccupantSystem.ApplyState(world, occupant, FieldOccupantState.MaterialGather);
        }

        // Pressing the button of the current level clears priority to 0, any other sets that
        // level. The else-if chain handles at most one priority input per update.
        if (PriorityHighButton.Pressed())
        {
            if (occupant.Cold->Priority != 3)
            {
                occupant.SetPriority(world, 3);
                AudioSystem.PlaySoundEffect(audioSettings.PriorityHighestSound, pos);
            }
            else
            {
                occupant.SetPriority(world, 0);
                AudioSystem.PlaySoundEffect(audioSettings.PriorityNoneSound, pos);
            }
        }
        else if (PriorityMiddleButton.Pressed())
        {
            if (occupant.Cold->Priority != 2)
            {
                occupant.SetPriority(world, 2);
                AudioSystem.PlaySoundEffect(audioSettings.PriorityHigherSound, pos);
            }
            else
            {
                occupant.SetPriority(world, 0);
                AudioSystem.PlaySoundEffect(audioSettings.PriorityNoneSound, pos);
            }
        }
        else if (PriorityLowButton.Pressed())
        {
            if (occupant.Cold->Priority != 1)
            {
                occupant.SetPriority(world, 1);
                AudioSystem.PlaySoundEffect(audioSettings.PriorityHighSound, pos);
            }
            else
            {
                occupant.SetPriority(world, 0);
                AudioSystem.PlaySoundEffect(audioSettings.PriorityNoneSound, pos);
            }
        }
        else if (PriorityHighButton.isActiveAndEnabled && UISystem.GetButton(BoundAction.Priority).ReleasedThisFrame())
        {
            // The controller action cycles priority 0, 1, 2, 3, 0. The sound is chosen from the
            // new value read after SetPriority. Example: 2 goes to 3 with the highest sound, 3
            // goes to 0 with the none sound.
            occupant.SetPriority(world, (byte) ((occupant.Cold->Priority + 1) % 4));

            var sound = audioSettings.PriorityNoneSound;
            switch (occupant.Cold->Priority)
            {
                case 1:
                    sound = audioSettings.PriorityHighSound;
                    break;
                case 2:
                    sound = audioSettings.PriorityHigherSound;
                    break;
                case 3:
                    sound = audioSettings.PriorityHighestSound;
                    break;
            }

            AudioSystem.PlaySoundEffect(sound, pos);
        }

        UpdateErrorIcons(world, occupant);
    }

}
