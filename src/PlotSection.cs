/*
 * Drives the assign-plot and remove-plot buttons of a building with a customisable plot. Pressing
 * an untoggled button enters plot placement for this building, with NegationActive marking
 * removal; pressing a toggled one returns to Standard. Both toggles are re-derived from the mode
 * and NegationActive every frame. For gamepad input, a short timed hold on IsUsingUI is released
 * once it expires.
 */
using UnityEngine;

public class PlotSection : DetailDisplaySectionOccupant
{
    public ExposedButton AssignPlotButton;
    public ExposedButton RemovePlotButton;

    /// <summary>
    /// The unscaled time when the IsUsingUI hold ends; it only matters while _waitForActivation is
    /// set.
    /// </summary>
    private float _deactivateUsingUiTime;
    private bool _waitForActivation;

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        if (AssignPlotButton.Pressed())
        {
            if (!AssignPlotButton.IsToggled())
            {
                world.Input.Reset();
                // The selection is set after Reset, so this building stays selected in the new
                // mode.
                world.Input.SelectedEntity = (EntityID) occupant.ID;
                world.StateManager.ChangeInteractionMode(world, InteractionMode.PlacePlot);

                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    world.Input.IsUsingUI = true;
                    _waitForActivation = true;
                    // Unscaled time keeps the hold running while game time is paused or slowed:
                    // pressed at 10.0 s, it ends on the first frame after 10.2 s.
                    _deactivateUsingUiTime = Time.unscaledTime + 0.2f;
                }
            }
            else
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
                world.Input.SelectedEntity = (EntityID) occupant.ID;
            }
        }

        if (RemovePlotButton.Pressed())
        {
            if (!RemovePlotButton.IsToggled())
            {
                world.Input.Reset();
                world.Input.SelectedEntity = (EntityID) occupant.ID;
                world.StateManager.ChangeInteractionMode(world, InteractionMode.PlacePlot);
                world.Input.NegationActive = true;
            }
            else
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
                world.Input.SelectedEntity = (EntityID) occupant.ID;
                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    world.Input.IsUsingUI = true;
                    _waitForActivation = true;
                    _deactivateUsingUiTime = Time.unscaledTime + 0.2f;
                }
            }
        }

        // The toggles come from the mode rather than from presses, so they stay correct when the
        // mode changes elsewhere.
        AssignPlotButton.Toggle(world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot &&
                                !world.Input.NegationActive);
        RemovePlotButton.Toggle(world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot &&
                                world.Input.NegationActive);

        if (_waitForActivation && world.Input.IsUsingUI && Time.unscaledTime > _deactivateUsingUiTime)
        {
	        world.Input.IsUsingUI = false;
	        _waitForActivation = false;
        }
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building &&
            occupant.State == FieldOccupantState.Complete &&
            occupant.Settings.Building.HasCustomizablePlot)
        {
            return true;
        }

        return false;
    }
}
