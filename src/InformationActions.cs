/*
 * Handles the information ring menu, which opens panels and displays and then hands control back
 * through the Standard state's SwitchRingmenuActions. Init must run before any sector is used,
 * because it caches that state in _state and every action except left dereferences it. The
 * IsClickable queries tie three sectors to whether their target currently applies.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class InformationActions : RingmenuActions
{
    /// <summary>
    /// Holds the StandardState cached by Init. It is null until Init runs, and also if the Standard
    /// state is not a StandardState.
    /// </summary>
    private StandardState _state;
    public InformationActions(RingMenuSetting setting) : base(setting, false)
    {
        
    }

    public override void Init(World world)
    {
        _state = world.StateManager.GetState(InteractionMode.Standard) as StandardState;
    }

    public override void RingTop(World world, CameraMode mode)
    {
        Game.SceneReferences.UIRoot.TopBarDisplay.ToggleTopBarNavigator(world);

        _state.SwitchRingmenuActions();
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        Game.SceneReferences.UIRoot.ResourceDisplay.SetFocus(world, !Game.SceneReferences.UIRoot.ResourceDisplay.HasFocus());

        _state.SwitchRingmenuActions();
    }
    
    public override bool IsClickableRingTopLeft(World world)
    {
        // The resource display cannot be focused from this menu while the camera is in Animal
        // mode.
        return world.CameraMovement.CameraMode != CameraMode.Animal;
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        // Left differs from the other sectors here: it switches to the repair tool only in Follow
        // mode and does not call SwitchRingmenuActions.
        if (mode == CameraMode.Follow)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.RepairTool);
            return;
        }
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        Game.SceneReferences.UIRoot.LogPanel.ToggleFocus(world);

        _state.SwitchRingmenuActions();
    }
    
    public override bool IsClickableRingBottomLeft(World world)
    {
        return Game.SceneReferences.UIRoot.LogPanel.HasEntries();
    }

    public override void RingBottom(World world, CameraMode mode)
    {
        UISystem.ShowGlossary(world,true);

        _state.SwitchRingmenuActions();
    }

    public override void RingBottomRight(World world, CameraMode mode)
    {
        Reset(world);
    }

    public override void RingRight(World world, CameraMode mode)
    {
        Game.SceneReferences.UIRoot.SideInformationHolder.ToggleNavigation(world);
        _state.SwitchRingmenuActions();
    }

    public override bool IsClickableRingRight(World world)
    {
        return Game.SceneReferences.UIRoot.SideInformationHolder.HasTutorialOrDecisions();
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
        Game.SceneReferences.UIRoot.AnimalStatusDisplay.SetFocus(world, !Game.SceneReferences.UIRoot.AnimalStatusDisplay.HasFocus());
        _state.SwitchRingmenuActions();
    }

    public override void Reset(World world)
    {
        // Reset swaps the actions back and immediately shows the ring menu again, whereas NoAction
        // only swaps.
        _state.SwitchRingmenuActions();
        Game.SceneReferences.UIRoot.RingMenu.Show(world, true);
    }

    public override void NoAction(World world)
    {
        _state.SwitchRingmenuActions();
    }
}
