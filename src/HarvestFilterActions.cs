/*
 * Binds ring menu sectors to the harvest tool's filters on HarvestState. There are toggles for
 * crops, tree, stone and fully grown, a reset on top, the shared negation toggle on bottom and the
 * inherited Reset on bottom-right. Each toggle sector has an IsToggled query that reads the same
 * static flag back.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class HarvestFilterActions : RingmenuActions
{
    public HarvestFilterActions(RingMenuSetting setting) : base(setting, true)
    {
    }

    public override void Init(World world)
    {
    }

    public override void RingTop(World world, CameraMode mode)
    {
        HarvestState.ResetAllFilters(world);
    }

    public override bool IsToggledRingTop(World world)
    {
        // Top lights only when none of crops, tree or stone is set. FullyGrown is not part of this
        // check, so it can stay on while top still shows as lit.
        return !HarvestState.Tree && !HarvestState.Stone && !HarvestState.Crops;
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        HarvestState.ToggleCropsFilter(world);
    }
    
    public override bool IsToggledRingTopLeft(World world)
    {
        return HarvestState.Crops;
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        HarvestState.ToggleTreeFilter(world);
    }
    
    public override bool IsToggledRingLeft(World world)
    {
        return HarvestState.Tree;
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        HarvestState.ToggleStoneFilter(world);
    }
    
    public override bool IsToggledRingBottomLeft(World world)
    {
        return HarvestState.Stone;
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

    public override void RingRight(World world, CameraMode mode)
    {
        HarvestState.ToggleFullGrownFilter(world);
    }
    
    public override bool IsToggledRingRight(World world)
    {
        return HarvestState.FullyGrown;
    }

    /// <summary>
    /// Top-right has no action in this menu.
    /// </summary>
    public override void RingTopRight(World world, CameraMode mode)
    {
    }
}
