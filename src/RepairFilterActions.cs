/*
 * Binds ring menu sectors to the repair tool's filters on RepairState. There are production, house
 * and food toggles, a top sector that resets them, the shared negation toggle on bottom and the
 * inherited Reset on bottom-right. Each toggle reads its static flag back through the matching
 * IsToggled query.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class RepairFilterActions : RingmenuActions
{
    public RepairFilterActions(RingMenuSetting setting) : base(setting, true)
    {
    }

    public override void Init(World world)
    {
    }

    public override void RingTop(World world, CameraMode mode)
    {
        RepairState.ResetFilters(world);
    }

    public override bool IsToggledRingTop(World world)
    {
        // Top shows as on only while none of the three category filters is set.
        return !RepairState.Production && !RepairState.Houses && !RepairState.Food;
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        RepairState.ToggleProductionFilter(world);
    }
    
    public override bool IsToggledRingTopLeft(World world)
    {
        return RepairState.Production;
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        RepairState.ToggleHousesFilter(world);
    }
    
    public override bool IsToggledRingLeft(World world)
    {
        return RepairState.Houses;
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        RepairState.ToggleFoodFilter(world);
    }
    
    public override bool IsToggledRingBottomLeft(World world)
    {
        return RepairState.Food;
    }

    public override void RingBottom(World world, CameraMode mode)
    {
        // Negation lives on StateManager and world.Input rather than on RepairState, so this
        // toggle is shared with the other filter menus.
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

    public override void RingRight(World world, CameraMode mode)
    {
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
    }
}
