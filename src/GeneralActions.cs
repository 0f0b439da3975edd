/*
 * Handles the main ring menu of the standard interaction state. Most sectors switch the
 * StateManager to a tool mode (collection, priority, destruction or disable), but only while the
 * camera is in Follow mode. Other sectors open UI panels, and the top sector swaps the standard
 * state's active ring menu actions and shows the menu again. Reset returns the interaction mode to
 * Standard.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class GeneralActions : RingmenuActions
{
    public GeneralActions(RingMenuSetting setting) : base(setting, false)
    {
        
    }

    public override void Init(World world)
    {
         
    }

    public override void RingTop(World world, CameraMode mode)
    {
        // The cast yields null when the current state is not a StandardState, and in that case
        // nothing happens.
        StandardState state = world.StateManager.GetCurrentState() as StandardState;
        if (state != null)
        {
            state.SwitchRingmenuActions();
            Game.SceneReferences.UIRoot.RingMenu.Show(world, true);
        }
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        if (mode == CameraMode.Follow)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.CollectionTool);
            return;
        }
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        if (mode == CameraMode.Follow)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.Priority);
            return;
        }
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        UISystem.ShowWorkerManagement(world, true);
    }

    public override void RingBottom(World world, CameraMode mode)
    {
        // Bottom depends on the camera mode. In Follow it toggles the building panel by passing
        // the inverse of its shown state, and in Animal it toggles focus on the animal interaction
        // display. In any other mode it does nothing.
        if (mode == CameraMode.Follow)
        {
            UISystem.ShowBuildingPanel(world, !Game.SceneReferences.UIRoot.BuildingDisplay.IsShown());
        }
        if (mode == CameraMode.Animal)
        {
            Game.SceneReferences.UIRoot.AnimalInteractionDisplay.SetFocus(world,!Game.SceneReferences.UIRoot.AnimalInteractionDisplay.HasFocus);
        }
    }

    public override void RingBottomRight(World world, CameraMode mode)
    {
        UISystem.ShowTechTree(world,true);
    }

    public override void RingRight(World world, CameraMode mode)
    {
        if (mode == CameraMode.Follow)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.DestructionTool);
            return;
        }
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
        if (mode == CameraMode.Follow)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.DisableTool);
            return;
        }
    }

    public override void Reset(World world)
    {
        world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
    }
}
