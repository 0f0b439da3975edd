/*
 * Binds ring menu sectors to the priority tool. Top-left, left and bottom-left set the positive
 * priority to 1, 2 or 3 through PriorityState.SetPrio, and each lights when
 * world.Input.PositivePriority holds that same number, so at most one of them shows as on. Bottom
 * toggles the shared negation flag, bottom-right calls the inherited Reset, and the other sectors
 * do nothing.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class PriorityFilterActions : RingmenuActions
{
    public PriorityFilterActions(RingMenuSetting setting) : base(setting, true)
    {
    }

    public override void Init(World world)
    {
         
    }

    /// <summary>
    /// Top is left empty here, unlike the other filter menus, where it clears filters.
    /// </summary>
    public override void RingTop(World world, CameraMode mode)
    {
        
        
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        PriorityState.SetPrio(world, 1);
    }
    
    public override bool IsToggledRingTopLeft(World world)
    {
        return world.Input.PositivePriority == 1;
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        PriorityState.SetPrio(world, 2);
    }
    
    public override bool IsToggledRingLeft(World world)
    {
        return world.Input.PositivePriority == 2;
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        PriorityState.SetPrio(world, 3);
    }
    
    public override bool IsToggledRingBottomLeft(World world)
    {
        return world.Input.PositivePriority == 3;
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
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
    }
}
