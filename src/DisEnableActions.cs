/*
 * Binds ring menu sectors to the disable/enable tool's filters on DisEnableState. Top-left toggles
 * the construction filter, left toggles the production filter, top resets all filters, bottom
 * flips the shared negation flag and bottom-right calls the inherited Reset. The remaining sectors
 * are left empty, and the toggle sectors and bottom report their lit state by reading the flags
 * back.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class DisEnableActions : RingmenuActions
{
    public DisEnableActions(RingMenuSetting setting) : base(setting,true)
    {
    }

    public override void Init(World world)
    {
         
    }

    public override void RingBottom(World world, CameraMode mode)
    {
        world.StateManager.ToggleNegateFilter(world);
    }

    public override bool IsToggledRingBottom(World world)
    {
        return world.Input.NegationActive;
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
    }

    public override void RingBottomRight(World world, CameraMode mode)
    {
        Reset(world);
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        DisEnableState.ToggleProductionFilter(world);
    }
    
    public override bool IsToggledRingLeft(World world)
    {
        return DisEnableState.Production;
    }

    public override void RingRight(World world, CameraMode mode)
    {
    }

    /// <summary>
    /// Unlike the other filter menus, top has no IsToggled override here, so its lit state comes
    /// from the base class.
    /// </summary>
    public override void RingTop(World world, CameraMode mode)
    {
        DisEnableState.ResetAllFilter(world);
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        DisEnableState.ToggleConstructionFilter(world);
    }
    
    public override bool IsToggledRingTopLeft(World world)
    {
        return DisEnableState.Construction;
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
    }
}
