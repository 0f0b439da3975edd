/*
 * Handles mouse and gamepad input for the world view each frame. ProcessInput first decides
 * whether the pointer is over UI by raycasting the UI canvases, then projects the pointer ray onto
 * the ground plane to find the hovered grid cell. After that, ProcessInputs runs the current
 * interaction state's click and drag state machine, negation, cancel on the secondary button and
 * the idle timer. The order matters because later steps read IsOverUI and Hover set by earlier
 * ones. All raycast helpers share one static event object and result list, so each clears the list
 * before use and they must not run nested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.Systems.InteractionStates;

public static class InputSystem
{
    /// <summary>
    /// Scratch objects reused by every raycast helper so that no per-call allocations are made.
    /// </summary>
    private static readonly PointerEventData _tmpEventData = new PointerEventData(null);
    private static readonly List<RaycastResult> _tmpRaycastResults = new List<RaycastResult>();
    
    public static void ProcessInput(World world)
    {
        world.Input.IsOverUI = IsOverUI(world);
        CalculateHoverGrid(world, Game.SceneReferences.Camera);
        ProcessInputs(world);
    }

    public static bool IsOverUI(World world)
    {
        // With a gamepad, the pointer is never treated as being over UI.
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            return false;

        _tmpEventData.position = UISystem.GetMousePosition();
        foreach (var raycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            // The list is cleared for each raycaster so that a hit from an earlier raycaster or an
            // earlier call is not counted; a disabled raycaster leaves it empty.
            _tmpRaycastResults.Clear();
            if (raycaster.enabled)
                raycaster.Raycast(_tmpEventData, _tmpRaycastResults);

            // Returns at the first raycaster that reports any hit.
            if (_tmpRaycastResults.Count > 0)
                return true;
        }

        return false;
    }
    public static bool IsMouseOverLogfile(World world)
    {
        _tmpEventData.position = UISystem.GetMousePosition();
        var raycaster = Game.SceneReferences.UIRoot.LogCanvasRaycaster;
        _tmpRaycastResults.Clear();
        if (raycaster.enabled)
            raycaster.Raycast(_tmpEventData, _tmpRaycastResults);

        // True only when the log canvas is hit and the log's vertical scrollbar object is active
        // in the hierarchy.
        return _tmpRaycastResults.Count > 0 && Game.SceneReferences.UIRoot.LogPanel.ScrollRect.verticalScrollbar.gameObject.activeInHierarchy;
    }

    public static bool IsOverCanvas(World world, GraphicRaycaster canvas)
    {
        _tmpEventData.position = UISystem.GetMousePosition();

        foreach (var raycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            _tmpRaycastResults.Clear();
            // Only the given raycaster is cast, and the others leave the list empty; unlike
            // IsOverUI, there is no gamepad early-out.
            if (raycaster == canvas && raycaster.enabled)
                raycaster.Raycast(_tmpEventData, _tmpRaycastResults);

            if (_tmpRaycastResults.Count > 0)
                return true;
        }

        return false;
    }
    
    public static bool IsOverUIElement(World world, Component component)
    {
        _tmpEventData.position = UISystem.GetMousePosition();

        foreach (var raycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            _tmpRaycastResults.Clear();
            if (raycaster.enabled)
                raycaster.Raycast(_tmpEventData, _tmpRaycastResults);

            // Matches only a hit on the component's own game object, not on its children.
            if (_tmpRaycastResults.Any(r => r.gameObject == component.gameObject))
                return true;
        }

        return false;
    }

    public static unsafe bool GetGridPositionFromRay(World world, Vector3 origin, Vector3 direction, out GridPosition position)
    {
        // Solves origin.y + t * direction.y = 0 for the point where the ray meets the y = 0 plane;
        // for example, origin y 10 and direction y -0.5 gives t = 20.
        var paramRayYPos0 = origin.y / -direction.y;
        var planePos = origin + direction * paramRayYPos0;
        // Rounds to the nearest cell; for example, x 3.6 and z -1.4 give cell (4, -1).
        position = new GridPosition(Mathf.RoundToInt(planePos.x), Mathf.RoundToInt(planePos.z));
        // position is set even when this returns false; the bounds test runs first, so Field is
        // never read outside the grid.
        return world.InBounds(position) && world.Field(position)->Enabled;
    }

    public static void CalculateHoverGrid(World world, Camera camera)
    {
        var inputState = world.Input;

        var mouseScreenPosition = UISystem.GetMousePosition();
        var ray = camera.ScreenPointToRay(new Vector3(mouseScreenPosition.x, mouseScreenPosition.y, camera.transform.position.z));

        var anyGridPositionHit = GetGridPositionFromRay(world, ray.origin, ray.direction, out var gridPosition);
        // Hover always gets the ray cell, and IsHovering says whether it is usable; this relies on
        // IsOverUI having been set earlier in the frame.
        inputState.Hover = gridPosition;
        inputState.IsHovering = anyGridPositionHit && !inputState.IsOverUI;
    }

    public static unsafe void ProcessInputs(World world)
    {
        world.ChangeCursor(world.StateManager.GetCurrentMode());

        var input = world.Input;
        input.CanShowPauseMenu = true;
        // Outside the strategy camera, input is reset and the rest of the method is skipped,
        // including cancel handling and the idle timer.
        if (world.CameraMovement.CameraMode != CameraMode.Strategy)
        {
            input.Reset();
            return;
        }
        var currentTool = world.StateManager.GetCurrentState();
        if (input.IsOverUI)
        {
            input.HoverEntity = EntityID.None;
        }
        currentTool.MarkHoverOccupantsForSingleClick(world);

        if (world.Input.State == InteractionMode.Standard)
            world.Input.SelectedBuildableOccupant = null;
        if (world.Input.State != InteractionMode.Standard && world.Input.State != InteractionMode.UI)
        {
            input.CanShowPauseMenu = false;
        }

        // MouseClick is cleared every frame; a press only starts a mouse-down when the pointer is
        // not over UI and no press is already in progress.
        var primaryAction = UISystem.GetButton(InputAction.ActionPrimary);
        input.MouseClick = false;
        if (!input.IsOverUI && !input.MouseDown && primaryAction.PressedThisFrame())
        {
            input.MouseDownPosition = UISystem.GetMousePosition();
            input.MouseDown = true;
        }
        if (primaryAction.ReleasedThisFrame())
        {
            if (input.MouseDown)
            {
                // The click tolerance is 0.4 inch in pixels, or 50 pixels when the DPI is unknown;
                // at 96 DPI that is about 38.4 pixels, so a release closer than that to the press
                // point, and not over UI, counts as a click.
                var d = Screen.dpi <= 0 ? 50 : Screen.dpi * 0.4f;
                if (Vector2.Distance(input.MouseDownPosition, UISystem.GetMousePosition()) < d)
                {
                    if (!input.IsOverUI)
                        input.MouseClick = true;
                }
            }
            // Any release ends the mouse-down, whether or not it counted as a click.
            input.MouseDown = false;
        }

        // Read before tool handling; an open popup blocks the secondary-button reset further down.
        var anyPopUpOpen = PopUpComponent.AnyPopUpOpen();

        // Tools that toggle negation, and any tool on a gamepad, flip it on release of the reverse
        // button; other tools hold it only while the button is pressed.
        if (currentTool.HasNegationState) 
            HandleNegationstates(world, currentTool.ToggleNegationState || UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad, currentTool);
        else
            input.NegationActive = false;

        if (!input.IsOverUI)
        {
            // In single-click mode, a press sets the start cell, the end follows the hover while
            // the button is held, and a release runs the interaction.
            if (currentTool.SingleClickMode)
            {
                if (!input.HasStartSelection && primaryAction.PressedThisFrame())
                {
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Action);
                    input.StartSelection = input.EndSelection = input.Hover;
                    input.HasStartSelection = true;
                }
                else if (input.HasStartSelection && !primaryAction.ReleasedThisFrame())
                {
                    // The secondary button cancels a selection in progress without interacting.
                    input.EndSelection = input.Hover;
                    currentTool.MarkHoverOccupantsForDragging(world);
                    if (UISystem.GetButton(InputAction.ActionSecondary).ReleasedThisFrame(true))
                    {
                        input.HasStartSelection = false;
                        currentTool.PlayCancelSound(world);
                        Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                    }
                }
                else if (input.HasStartSelection && primaryAction.ReleasedThisFrame())
                {
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                    currentTool.Interaction(world);
                    currentTool.PlayInteractionSound(world);
                    input.HasStartSelection = false;
                }
                // another hover mode where entities should not been shown on hover but only after e.g. unlocking a ringmenu action
                else
                {
                    // With no selection, the hover entity is kept only for tools that act on
                    // occupants but not on workers, and only when the occupant is outlined and the
                    // cursor is not in the Action state; otherwise it is cleared and the cursor
                    // returns to Standard.
                    if (input.IsHovering && 
                        !currentTool.Interactors.HasFlag(Interactors.Worker) && 
                        (currentTool.Interactors & InteractorHelper.Occupants()) > 0)
                    {
                        if (WorldUtil.GetFieldOccupant(world, input.HoverEntity, out var occ))
                        {
                            if (occ.Hot->ShowOutline && Game.Settings.GamepadCursorSettings.GetModState() != GamepadCursorSettings.CursorState.Action)
                            {
                                Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Hover);
                            }
                            else
                            {
                                input.HoverEntity = EntityID.None;
                                Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                            }
                        }
                        else
                        {
                            input.HoverEntity = EntityID.None;
                            Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                        }
                    }

                    // Keeps start and end on the hover cell so the empty selection follows the
                    // pointer.
                    input.StartSelection = input.EndSelection = input.Hover;
                }
            }
            else
            {
                // Two styles are supported. A drag selects on release. A short click (MouseClick)
                // on release instead sets SelectionInProgress, the next press runs the
                // interaction, and the release after that lands here and clears the flag.
                if (!input.HasStartSelection && input.SelectionInProgress && primaryAction.ReleasedThisFrame())
                {
                    input.SelectionInProgress = false;
                }
                else if (!input.IsUsingUI && !input.HasStartSelection && !input.SelectionInProgress && primaryAction.PressedThisFrame())
                {
                    input.StartSelection = input.EndSelection = input.Hover;
                    input.HasStartSelection = true;
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Action);
                }
                else if (input.HasStartSelection && !input.SelectionInProgress && input.MouseClick && primaryAction.ReleasedThisFrame())
                {
                    input.SelectionInProgress = true;
                }
                else if (input.HasStartSelection && (!input.SelectionInProgress && primaryAction.ReleasedThisFrame() || 
                                                     input.SelectionInProgress && primaryAction.PressedThisFrame()))
                {
                    // The selection is cleared after interacting, but SelectionInProgress stays
                    // set until the next release is consumed by the first branch.
                    currentTool.Interaction(world);
                    currentTool.PlayInteractionSound(world);
                    input.HasStartSelection = false;
                    input.StartSelection = input.EndSelection = input.Hover;
                }
                else if(input.HasStartSelection && (primaryAction.Pressed() || input.SelectionInProgress))
                {
                    input.EndSelection = input.Hover;
                    // The direction is only updated while the end is within one cell of the start;
                    // for example, start (5,5) and end (6,5) give (-1,0).
                    if (Vector2.Distance(input.StartSelection.ToVector2, input.EndSelection.ToVector2) <= 1)
                    {
                        input.MouseClickDirection = input.StartSelection.ToVector2 - input.EndSelection.ToVector2;
                    }
                    currentTool.MarkHoverOccupantsForDragging(world);
                    if (UISystem.GetButton(InputAction.ActionSecondary).ReleasedThisFrame(true))
                    {
                        input.HasStartSelection = false;
                        currentTool.PlayCancelSound(world);
                        input.StartSelection = input.EndSelection = input.Hover;
                        input.SelectionInProgress = false;
                        Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                    }
                }
            }
        }
        
        // On a gamepad while placing a plot, secondary returns to UI mode. Otherwise the tool gets
        // hooks before and after the input reset, and the mode returns to Standard.
        if (!anyPopUpOpen && UISystem.GetButton(InputAction.ActionSecondary).ReleasedThisFrame())
        {
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot)
            {
                world.StateManager.ChangeInteractionMode(world, InteractionMode.UI);
            }
            else
            {
                currentTool.StateBeforeWorldReset(world);
                input.Reset();
                currentTool.StateAfterReset(world);
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            }
        }

        // Adds the unscaled frame time while nothing is selected and sets the timer back to zero
        // otherwise.
        if (world.Input.IsNothingSelected())
            world.Input.NothingSelectedTime += world.Time.UnscaledDeltaTime;
        else
            world.Input.NothingSelectedTime = 0;
    }

    private static void HandleNegationstates(World world, bool toggle, InteractionState state)
    {
        var input = world.Input;
        if (toggle)
        {
            // In toggle mode, negation flips once per release of the reverse button.
            if (UISystem.GetButton(InputAction.ActionReverse).ReleasedThisFrame(true))
            {
                input.NegationActive = !input.NegationActive;
            }
        }
        else
        {
            // In hold mode, negation follows the button state every frame.
            input.NegationActive = UISystem.GetButton(InputAction.ActionReverse).Pressed(true);
        }

        // The state is told the negation value every frame, whether or not it changed.
        state.HandleNegation(world, input.NegationActive);
    }
}
