/*
 * Maps ring menu sectors to the deconstruction filter flags held statically on
 * DeconstructionState. Three sectors toggle the construction, house and road filters, the top
 * sector clears them, bottom flips the shared negation flag and bottom-right calls the inherited
 * Reset. Each action has a matching IsToggled query that reads the same flag back, so the menu can
 * show which filters are on.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class DeconstructionFilterActions : RingmenuActions
{
    public DeconstructionFilterActions(RingMenuSetting setting) : base(setting, true)
    {
    }

    public override void Init(World world)
    {
    }

    public override void RingTop(World world, CameraMode mode)
    {
        DeconstructionState.ResetFilters(world);
    }

    public override bool IsToggledRingTop(World world)
    {
        // Top shows as on only when all three category flags are false, meaning no category filter
        // is chosen.
        return !DeconstructionState.Roads && !DeconstructionState.Constructions && !DeconstructionState.Houses;
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        DeconstructionState.ToggleConstructionsFilter(world);
    }
    
    public override bool IsToggledRingTopLeft(World world)
    {
        return DeconstructionState.Constructions;
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        DeconstructionState.ToggleHousesFilter(world);
    }
    
    public override bool IsToggledRingLeft(World world)
    {
        return DeconstructionState.Houses;
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        DeconstructionState.ToggleRoadsFilter(world);
    }
    
    public override bool IsToggledRingBottomLeft(World world)
    {
        return DeconstructionState.Roads;
    }

    public override void RingBottom(World world, CameraMode mode)
    {
        world.StateManager.ToggleNegateFilter(world);
    }

    public override bool IsToggledRingBottom(World world)
    {
        return world.Input.NegationActive;
    }

    public override void RingBottomRight(World world, CameraMode mode)
    {
        Reset(world);
    }

    /// <summary>
    /// The right and top-right sectors do nothing in this menu.
    /// </summary>
    public override void RingRight(World world, CameraMode mode)
    {
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
    }
}
