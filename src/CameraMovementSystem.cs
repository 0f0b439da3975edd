/*
 * Drives the game camera each frame through three modes: Strategy (free panning over the ground),
 * Animal (a fixed view target) and Overview (a world map view with its own camera).
 * UpdateCameraPosition runs the frame in a fixed order: mode switching input, then HandleZoom,
 * then strategy panning, then HandleTransitions, and finally UpdateSettingsBasedOnZoom, which
 * reads the final Zoom. The shared state lives on world.CameraMovement. On it, Zoom runs from 0 to
 * 1 inside Strategy, and the values 1, 2 and 3 mark the Strategy, Animal and Overview poses.
 * TransitionTo snapshots the current pose, and HandleTransitions then animates Zoom toward the
 * target mode's value. The public MoveCameraTowards… methods set a forced target that the strategy
 * movement code pulls the ground position toward until it arrives or the player interrupts.
 */
using TMPro;
using UnityEngine;

using System;
using System.Linq;
using Assets.Scripts.Systems;
using Assets.Scripts.Systems.InteractionStates;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Components;
using Rewired;

public static class CameraMovementSystem
{
    /// <summary>
    /// Length of the diagonal of the camera bounds (MinX/MinZ to MaxX/MaxZ), set in PreLoadInit;
    /// forced movement divides by it to turn a remaining distance into a 0..1 fraction for its
    /// speed curve.
    /// </summary>
    private static float _diagonalDistance = 0f;
    /// <summary>
    /// Seconds the movement stick has been held near full deflection; it drives the gamepad
    /// precision dampener in HandleStrategyCameraMovement and is reset whenever stick input drops
    /// below the drift threshold.
    /// </summary>
    private static float _movementTime = 0f;

    /// <summary>
    /// Must run before the first UpdateCameraPosition, because forced movement relies on
    /// _diagonalDistance set here. Zoom starts at 0.9 with ZoomTarget 0.5, so the strategy camera
    /// eases in from a farther view on the first frames.
    /// </summary>
    public static void PreLoadInit(World world)
    {
        CameraMovement cameraMovement = world.CameraMovement;
        cameraMovement.GroundPositionTarget = cameraMovement.GroundPosition = Game.Settings.Level.StartPosition.ToWorldPosition;
        cameraMovement.ZoomTarget = 0.5f;
        cameraMovement.Zoom = 0.9f;
        cameraMovement.CameraMode = CameraMode.Strategy;
        cameraMovement.SourceCameraMode = CameraMode.Strategy;
        cameraMovement.TargetCameraMode = CameraMode.Strategy;
        // Snapshot of the camera's projection times view matrix taken at load time; it is stored
        // for later use and is not refreshed by this class.
        world.CameraMovement.PauseWorldToScreenMatrix = Game.SceneReferences.Camera.projectionMatrix * Game.SceneReferences.Camera.worldToCameraMatrix;
        // for the blurry background in the pause menu
        Game.SceneReferences.Camera.clearStencilAfterLightingPass = true;
        // for necesary for the glitch postprocessing effect
        Game.SceneReferences.Camera.depthTextureMode = DepthTextureMode.Depth;
        // The vector from the max corner to the min corner of the allowed ground area; only its
        // magnitude is kept. For example, bounds 0..300 on X and 0..400 on Z give 500.
        Vector3 dif = new Vector3(Game.Settings.CameraSettings.MinX, 0, Game.Settings.CameraSettings.MinZ) - new Vector3(Game.Settings.CameraSettings.MaxX, 0, Game.Settings.CameraSettings.MaxZ);
        _diagonalDistance = dif.magnitude;
    }

    public static void Init(World world)
    {

    }

    /// <summary>
    /// Per-frame entry point. Input counts only when the application has focus, the mouse is inside
    /// the screen and the game is not over. When MovementDisabled is set, the method returns before
    /// zoom, transitions and render settings are touched.
    /// </summary>
    public static void UpdateCameraPosition(World world)
    {
        var mousePosition = UISystem.GetMousePosition();
        // Gamepad use still goes through this mouse bounds check, so a cursor outside the window
        // blocks all camera input.
        var isMouseWithinScreen = mousePosition.x >= 0f && mousePosition.y >= 0f && mousePosition.x <= Screen.width && mousePosition.y <= Screen.height;
        var inputAllowed = Application.isFocused && isMouseWithinScreen && !world.IsGameOver;

        if (world.CameraMovement.MovementDisabled)
            return;

        // The CameraMode axis steps through mode indices 0 to 2 by one step per input frame.
        float zoomIoInput = UISystem.GetAxis(InputActionData.General_CameraMode);
        if (zoomIoInput != 0 && inputAllowed)
        {
            int currentMode = (int)world.CameraMovement.TargetCameraMode;
            // Strong inputs are snapped to ±1. Weak nonzero values stay fractional and are
            // truncated by the int cast below, so, for example, mode 1 plus 0.1 gives 1 and causes
            // no change.
            if (zoomIoInput < -0.2f)
                zoomIoInput = -1;
            else if (zoomIoInput > 0.2f)
                zoomIoInput = 1;

            int targetMode = (int)(currentMode + zoomIoInput);
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse)
            {
                // For keyboard and mouse, stepping up past the last mode wraps to index 0 (3
                // becomes 0). Stepping below 0 is not wrapped and is rejected by the range check
                // on the next line, so gamepads stop at both ends.
                targetMode = targetMode > 2 ? targetMode % 3 : targetMode;
            }

            if (targetMode != currentMode && targetMode >= 0 && targetMode < 3)
                TransitionTo(world, (CameraMode)targetMode);
        }
        else if (inputAllowed)
        {
            // Direct mode keys are checked only when the mode axis gave no input this frame, and
            // only the first released key of the three is acted on.
            if (UISystem.GetButton(InputActionData.Camera_SetGroundHeight).ReleasedThisFrame(true))
            {
                TransitionTo(world, CameraMode.Strategy);
            }
            else if (UISystem.GetButton(InputActionData.Camera_SetAnimalHeight).ReleasedThisFrame(true))
            {
                TransitionTo(world, CameraMode.Animal);
            }
            else if (UISystem.GetButton(InputActionData.Camera_SetOverviewHeight).ReleasedThisFrame(true))
            {
                TransitionTo(world, CameraMode.Overview);
            }
        }

        // Zoom runs before panning so that panning and the blend toward the animal view use this
        // frame's Zoom, and transitions run afterward so that they can override the pose set by
        // either.
        HandleZoom(world, inputAllowed);
        // Free strategy panning and its pose calculation are skipped during a transition, because
        // HandleTransitions owns the camera pose then.
        if (!world.CameraMovement.IsInCameraTransition && world.CameraMovement.CameraMode == CameraMode.Strategy)
            HandleStrategyCameraMovement(world, inputAllowed);
        HandleTransitions(world);
        // Runs last so that shadows, clip planes, fog, light and UI alpha match the camera pose
        // and Zoom of this frame.
        UpdateSettingsBasedOnZoom(world);
    }
    
    /// <summary>
    /// Applies per-frame render and UI settings from curves. Zoom drives shadow distance, far clip
    /// and UI alpha. distanceRatio drives fog and light intensity; it is the camera's distance from
    /// CameraClosestPosition divided by the distance from that point to OverviewCameraTarget,
    /// clamped to 0..1.
    /// </summary>
    private static void UpdateSettingsBasedOnZoom(World world)
    {
        CameraMovement cameraMovement = world.CameraMovement;
        CameraSettings settings = Game.Settings.CameraSettings;
        SceneReferences sceneReferences = Game.SceneReferences;
        var volume = Game.Settings.PostProcesssProfile;
        // These two quality settings are rewritten on every call, so any other change to them is
        // overwritten on the next frame.
        QualitySettings.shadowProjection = ShadowProjection.StableFit;
        QualitySettings.shadowCascades = 4;
        float closestStrategyCameraDistance = Vector3.Distance(Game.SceneReferences.CameraClosestPosition.position, Game.SceneReferences.OverviewCameraTarget.position);
        float currentStrategyCameraDistance = Vector3.Distance(Game.SceneReferences.CameraClosestPosition.position, Game.SceneReferences.Camera.transform.position);
        // For example, if the overview target is 100 units from the closest position and the
        // camera is 25 units from it, the ratio is 0.25. Any distance at or beyond 100 gives 1.
        var distanceRatio = Mathf.Clamp01(Mathf.InverseLerp(0, closestStrategyCameraDistance, currentStrategyCameraDistance));
        // Shadow distance and ambient light come from whichever camera is active: the biome's
        // light data for the main camera, or fixed world map settings. If neither camera is
        // active, both values are left as they are.
        if (Game.SceneReferences.Camera.isActiveAndEnabled)
        {
            QualitySettings.shadowDistance = settings.ShadowDistanceCurve.Evaluate(cameraMovement.Zoom);
            RenderSettings.ambientLight = world.BiomeTrack.CurrentLightData.AmbientColor;
        }
        else if (Game.SceneReferences.WorldMapCamera.isActiveAndEnabled)
        {
            QualitySettings.shadowDistance = Game.Settings.WorldMapSettings.ShadowDistance;
            RenderSettings.ambientLight = Game.Settings.WorldMapSettings.AmbientColor;
        }

        // handle camera settings
        var farClipPlane = settings.FarClipPlaneCurve.Evaluate(cameraMovement.Zoom);
        // All three cameras share one far clip so that their layers render to the same depth.
        sceneReferences.Camera.farClipPlane = farClipPlane;
        sceneReferences.FlatGroundAndSkyCamera.farClipPlane = farClipPlane;
        sceneReferences.PlateauZPreparationCamera.farClipPlane = farClipPlane;

        // handle environment settings
        var fogMultiplier = settings.FogDistanceMultiplierCurve.Evaluate(distanceRatio);
        var lightInstensityMult = settings.LightIntensityCurve.Evaluate(distanceRatio);
        // Fog distances and light intensity are scaled from the biome's base values on each call,
        // not accumulated, so repeated calls are stable.
        RenderSettings.fogStartDistance = world.BiomeTrack.CurrentLightData.FogStartDistance * fogMultiplier;
        RenderSettings.fogEndDistance = world.BiomeTrack.CurrentLightData.FogEndDistance * fogMultiplier;
        Game.SceneReferences.PrimaryLight.intensity = world.BiomeTrack.CurrentLightData.LightIntensity * lightInstensityMult;

        //handle UI Settings
        if (!Game.SceneReferences.UIRoot.UIHidden)
        {
            // The three UI layers fade by Zoom alone, so, for example, the strategy UI can fade
            // out as Zoom moves from 1 toward 2. Nothing is changed while the UI is hidden.
            Game.SceneReferences.UIRoot.SetAnimalUIAlpha(settings.AnimalUITransparencyCurve.Evaluate(cameraMovement.Zoom));
            Game.SceneReferences.UIRoot.SetStategyUiAlpha(settings.StrategyUITransparencyCurve.Evaluate(cameraMovement.Zoom));
            Game.SceneReferences.UIRoot.SetWorldMapUIAlpha(settings.WorldMapUITransparencyCurve.Evaluate(cameraMovement.Zoom));
        }
    }

    /// <summary>
    /// Runs every frame. During a transition it moves Zoom toward the target mode's value and
    /// blends the main camera from the snapshot taken in TransitionTo. It then switches between the
    /// main and world map cameras by Zoom and places the world map camera along its close and far
    /// targets.
    /// </summary>
    private static void HandleTransitions(World world)
    {
        CameraMovement cameraMovement = world.CameraMovement;
        CameraSettings settings = Game.Settings.CameraSettings;
        SceneReferences sceneRefs = Game.SceneReferences;

        if (cameraMovement.IsInCameraTransition)
        {
            // Defaults used when no CameraTransitions entry matches the source and target pair. In
            // that case Zoom still moves toward 1, and the pose is left alone because the curves
            // stay null.
            float zoomTarget = 1f;
            float transitionSpeed = 1f;
            AnimationCurve heightCurve = null;
            AnimationCurve angleCurve = null;

            Vector3 cameraTargetPosition = cameraMovement.OriginalPosition;
            Quaternion cameraTargetRotation = cameraMovement.OriginalRotation;
            Vector3 originalPosition = cameraMovement.OriginalPosition;
            Quaternion originalRotation = cameraMovement.OriginalRotation;

            for (int i = 0; i < settings.CameraTransitions.Count; i++)
            {
                var transition = settings.CameraTransitions[i];
                if (transition.Source == cameraMovement.SourceCameraMode && transition.Target == cameraMovement.TargetCameraMode)
                {
                    transitionSpeed = transition.Speed;
                    angleCurve = transition.AngleCurve;
                    heightCurve = transition.DistanceCurve;
                    switch (transition.Target)
                    {
                        case CameraMode.Strategy:
                            // Strategy zoom lives in 0..1, so a remembered StrategyCameraZoom
                            // above 1 is capped. The strategy pose is computed at that zoom so
                            // that the blend ends exactly where normal panning will take over.
                            zoomTarget = Mathf.Min(1, cameraMovement.StrategyCameraZoom);
                            CalculateStrategyCameraPosition(world, zoomTarget, out Vector3 position, out Quaternion rotation);
                            cameraTargetPosition = position;
                            cameraTargetRotation = rotation;
                            break;
                        case CameraMode.Animal:
                            zoomTarget = 2f;
                            cameraTargetPosition = sceneRefs.AnimalViewCameraTarget.position;
                            cameraTargetRotation = sceneRefs.AnimalViewCameraTarget.rotation;
                            break;
                        case CameraMode.Overview:
                            zoomTarget = 3f;
                            cameraTargetPosition = sceneRefs.OverviewCameraTarget.position;
                            cameraTargetRotation = sceneRefs.OverviewCameraTarget.rotation;
                            break;
                    }
                    break;
                }
            }

            cameraMovement.ZoomTarget = zoomTarget;
            // Keeps the speed factor within 0.5..3, so a tiny jump such as 0.1 still animates at
            // half speed and a long jump is at most three times faster.
            world.CameraMovement.ZoomDistance = Mathf.Clamp(world.CameraMovement.ZoomDistance, 0.5f, 3f);
            // get the size of the jump from current mode to new mode => the bigger the distance the faster should be the animation
            cameraMovement.Zoom = Mathf.MoveTowards(cameraMovement.Zoom, cameraMovement.ZoomTarget, transitionSpeed * world.Time.UnscaledDeltaTime * world.CameraMovement.ZoomDistance);
            // Completion hands control back. CameraMode only changes here, so TransitionTo and
            // HandleZoom see the old mode for the whole transition.
            if (Mathf.Abs(cameraMovement.Zoom - cameraMovement.ZoomTarget) <= 0.001f)
            {
                cameraMovement.CameraMode = cameraMovement.TargetCameraMode;
                cameraMovement.IsInCameraTransition = false;
                world.CameraMovement.ZoomDistance = 1f;
            }

            if (heightCurve != null && angleCurve != null)
            {
                // Progress of the transition as a 0..1 fraction of the zoom span. For example,
                // OriginalZoom 0.5, target 3 and Zoom 1.75 give 0.5.
                var time = Mathf.Abs(Mathf.InverseLerp(cameraMovement.OriginalZoom, cameraMovement.ZoomTarget, cameraMovement.Zoom));
                // use two animation curves, one for position and one for rotation
                var heightEvaluate = heightCurve.Evaluate(time);
                var angleEvaluate = angleCurve.Evaluate(time);

                // Both lerps start from the snapshot taken in TransitionTo and not from the
                // previous frame's pose, so the path depends only on progress and the two curves.
                Vector3 pos = Vector3.Lerp(originalPosition, cameraTargetPosition, heightEvaluate);
                Quaternion rot = Quaternion.Lerp(originalRotation, cameraTargetRotation, angleEvaluate);

                sceneRefs.Camera.transform.position = pos;
                sceneRefs.Camera.transform.rotation = rot;
                world.CameraMovement.CurrentRotation = rot;
            }
        }


        // Past the threshold the world map camera replaces the main camera. Below it, the world
        // map selection and hover are cleared on every frame.
        if (cameraMovement.Zoom >= settings.WorldMapCameraSwitchThreshold)
        {
            Game.SceneReferences.Camera.gameObject.SetActive(false);
            Game.SceneReferences.WorldMapCamera.gameObject.SetActive(true);
        }
        else
        {
            world.WorldMap.SelectedObject = null;
            world.WorldMap.HoveredObject = null;
            Game.SceneReferences.Camera.gameObject.SetActive(true);
            Game.SceneReferences.WorldMapCamera.gameObject.SetActive(false);
        }

        // Maps Zoom from the switch threshold to 3 onto 0..1. For example, a threshold of 2.5 and
        // Zoom 2.75 give 0.5. Below the threshold the value is 0, so the world map camera waits at
        // its close position.
        var relativeZoom = Mathf.Clamp01(Mathf.InverseLerp(settings.WorldMapCameraSwitchThreshold, 3f, cameraMovement.Zoom));
        var posWeightFactor = settings.OverviewDistancePlaneCurve.Evaluate(relativeZoom);
        var heightWeightFactor = settings.OverviewHeightCurve.Evaluate(relativeZoom);
        var planeComponent = Vector3.Lerp(sceneRefs.WorldMapCameraCloseTarget.position, sceneRefs.WorldMapCameraFarTarget.position, posWeightFactor);
        var heightComponent = Vector3.Lerp(sceneRefs.WorldMapCameraCloseTarget.position, sceneRefs.WorldMapCameraFarTarget.position, heightWeightFactor);
        // Horizontal placement and height follow separate curves along the same close-to-far line,
        // so the camera can rise faster than it pulls back, or the other way round.
        var cameraPos = new Vector3(planeComponent.x, heightComponent.y, planeComponent.z);
        Game.SceneReferences.WorldMapCamera.transform.position = cameraPos;

        var lookAtHeight = Mathf.Lerp(settings.OverviewTargetHeightClose, settings.OverviewTargetHeightFar, relativeZoom);
        // The camera looks at the player's world map position, at a height lerped between the
        // close and far look-at heights.
        var cameraTarget = new Vector3(world.WorldMap.PlayerPosition.x, lookAtHeight, world.WorldMap.PlayerPosition.z);
        var lookAtDir = (cameraTarget - cameraPos).normalized;
        Game.SceneReferences.WorldMapCamera.transform.rotation = Quaternion.LookRotation(lookAtDir);

        // Publishes the same 0..1 world map zoom to all shaders under a global name.
        Shader.SetGlobalFloat("_WorldmapZoom", relativeZoom);
    }

    /// <summary>
    /// Applies manual zoom input and, while the camera is not in a transition, handles the
    /// automatic mode changes that zooming past a threshold triggers. Near the current mode's zoom
    /// value it also blends the pose toward a neighbouring mode, so scrolling previews the next
    /// view before committing.
    /// </summary>
    private static void HandleZoom(World world, bool inputAllowed)
    {
        CameraMovement cameraMovement = world.CameraMovement;
        SceneReferences sceneReferences = Game.SceneReferences;
        CameraSettings settings = Game.Settings.CameraSettings;

        bool allowZooming = !cameraMovement.IsInCameraTransition && inputAllowed && UISystem.IsCameraZoomingAllowed() && !InputSystem.IsMouseOverLogfile(world);
        // The zoom value of the current mode (Strategy 1, Animal 2, Overview 3); ZoomTarget is
        // pulled back toward it.
        float zoomTargetValue = GetZoomTargetValue(cameraMovement.CameraMode);

        if (allowZooming)
        {
            float changedValueThroughZoomKeys = UISystem.GetAxis(InputActionData.General_CameraZoom) * settings.KeyboardZoomSpeed;
            float mouseVerticalMovement = UISystem.GetAxis(InputActionData.General_MouseScroll);
            // Scroll input under the drift threshold is ignored. Mouse scroll is divided by 100
            // and gamepad input by its own dampener, then both are scaled by the sensitivity
            // curve. For example, a scroll of 120 with a curve value of 1 changes the target by
            // 1.2.
            float zoomTargetChange = Mathf.Abs(mouseVerticalMovement) < Game.Settings.DeviceInputSettings.InputDriftThreshold  ? 0f : (mouseVerticalMovement / (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad ? Game.Settings.DeviceInputSettings.GamepadZoomDampener : 100f) * settings.ZoomSensitivityCurve.Evaluate(GameSettings.Instance.ScrollSensitivity));
            
            // With the default direction a positive scroll lowers ZoomTarget, which zooms in; the
            // inverted setting flips this.
            float scrollDir = GameSettings.Instance.ScrollDir == Assets.Scripts.UI.Components.SettingsDisplay.EScrollDirection.Inverted ? 1f : -1f;
            zoomTargetChange *= scrollDir;
            
            float finalzoomTargetChange = changedValueThroughZoomKeys + zoomTargetChange;
            cameraMovement.ZoomTarget += finalzoomTargetChange;
            cameraMovement.ZoomTarget = Mathf.Clamp(cameraMovement.ZoomTarget, 0f, 3f);
            // Resistance: a target beyond the current mode's value drifts back toward it by
            // MouseWheelTransitionResistance per second and never crosses it. For example, in
            // Animal (2) a target of 2.3 is pulled down toward 2. Nothing is pulled back from
            // above Overview's 3, nor from below Strategy's 1, so zooming inside 0..1 is free.
            if (cameraMovement.ZoomTarget > zoomTargetValue && zoomTargetValue < 3f)
            {
                cameraMovement.ZoomTarget -= world.Time.UnscaledDeltaTime * settings.MouseWheelTransitionResistance;
                cameraMovement.ZoomTarget = Mathf.Max(cameraMovement.ZoomTarget, zoomTargetValue);
            }
            else if (cameraMovement.ZoomTarget < zoomTargetValue && zoomTargetValue > 1f)
            {
                cameraMovement.ZoomTarget += world.Time.UnscaledDeltaTime * settings.MouseWheelTransitionResistance;
                cameraMovement.ZoomTarget = Mathf.Min(cameraMovement.ZoomTarget, zoomTargetValue);
            }
            // Frame-rate dependent smoothing: each frame closes the fraction ManualZoomSmoothing ×
            // dt of the gap, for example 10 × 0.016 = 16% of it.
            cameraMovement.Zoom = Mathf.Lerp(cameraMovement.Zoom, cameraMovement.ZoomTarget, settings.ManualZoomSmoothing * world.Time.UnscaledDeltaTime);
        }

        for (int i = 0; i < settings.CameraTransitions.Count; i++)
        {
            var transition = settings.CameraTransitions[i];
            if (transition.Source == cameraMovement.CameraMode && transition.HasAutomaticTransition)
            {
                // Only transitions whose threshold lies on the same side of the mode value as the
                // current Zoom act. For example, in Strategy (1) with a threshold of 1.2 toward
                // Animal, a Zoom of 1.05 places the camera partway toward the animal pose.
                if ((cameraMovement.Zoom <= zoomTargetValue && transition.Threshold <= zoomTargetValue) || (cameraMovement.Zoom >= zoomTargetValue && transition.Threshold >= zoomTargetValue))
                {
                    // Fraction of the way between the two modes' zoom values. Strategy to Animal
                    // at Zoom 1.1 gives 0.1.
                    var time = Mathf.Abs(Mathf.InverseLerp(GetZoomTargetValue(transition.Source), GetZoomTargetValue(transition.Target), cameraMovement.Zoom));
                    GetZoomTargetPositionRotation(world, transition.Source, out Vector3 originalPosition, out Quaternion originalRotation);
                    GetZoomTargetPositionRotation(world, transition.Target, out Vector3 cameraTargetPosition, out Quaternion cameraTargetRotation);

                    // use two animation curves, one for position and one for rotation
                    var heightEvaluate = transition.DistanceCurve.Evaluate(time);
                    var angleEvaluate = transition.AngleCurve.Evaluate(time);

                    Vector3 pos = Vector3.Lerp(originalPosition, cameraTargetPosition, heightEvaluate);
                    Quaternion rot = Quaternion.Lerp(originalRotation, cameraTargetRotation, angleEvaluate);

                    sceneReferences.Camera.transform.position = pos;
                    sceneReferences.Camera.transform.rotation = rot;
                    world.CameraMovement.CurrentRotation = rot;
                }
                // Thresholds are compared against the smoothed Zoom, not ZoomTarget, so a
                // transition starts only once the camera has actually zoomed past the threshold.
                if (allowZooming)
                {
                    bool transitionCheck = false;
                    switch (transition.ThresholdCheck)
                    {
                        case EThresholdType.GreaterThan:
                            transitionCheck = cameraMovement.Zoom > transition.Threshold;
                            break;
                        case EThresholdType.SmallerThan:
                            transitionCheck = cameraMovement.Zoom < transition.Threshold;
                            break;
                    }

                    if (transitionCheck)
                    {
                        // Passing the threshold as the source zoom makes ZoomDistance measure the
                        // jump from the threshold, not from the frame's overshoot. The return
                        // stops further transitions from firing in the same frame.
                        TransitionTo(world, transition.Target, transition.Threshold);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The Strategy pose is computed at zoom 1 (the mode's own value) from the current ground
    /// position, so it moves as the player pans. The other modes read fixed scene targets.
    /// </summary>
    private static void GetZoomTargetPositionRotation(World world, CameraMode mode, out Vector3 position, out Quaternion rotation)
    {
        SceneReferences sceneReferences = Game.SceneReferences;
        position = Vector3.zero;
        rotation = Quaternion.identity;
        switch (mode)
        {
            case CameraMode.Strategy:
                CalculateStrategyCameraPosition(world, GetZoomTargetValue(CameraMode.Strategy), out Vector3 pos, out Quaternion rot);
                position = pos;
                rotation = rot;
                break;
            case CameraMode.Animal:
                position = sceneReferences.AnimalViewCameraTarget.position;
                rotation = sceneReferences.AnimalViewCameraTarget.rotation;
                break;
            case CameraMode.Overview:
                position = sceneReferences.OverviewCameraTarget.position;
                rotation = sceneReferences.OverviewCameraTarget.rotation;
                break;
        }
    }

    /// <summary>
    /// The single mapping from mode to zoom value; TransitionTo and HandleTransitions use the same
    /// literals 2 and 3.
    /// </summary>
    private static float GetZoomTargetValue(CameraMode mode)
    {
        switch (mode)
        {
            case CameraMode.Strategy: return 1f;
            case CameraMode.Animal: return 2f;
            case CameraMode.Overview: return 3f;
            default: return 0f;
        }
    }

    /// <summary>
    /// Updates the ground position from one of three sources in priority order: mouse drag, forced
    /// movement, or stick and edge-scroll input. It then smooths and clamps the ground position and
    /// places the camera from it. Above Zoom 1 the pose is blended toward the animal view.
    /// </summary>
    private static void HandleStrategyCameraMovement(World world, bool inputAllowed)
    {
        CameraMovement cameraMovement = world.CameraMovement;
        CameraSettings settings = Game.Settings.CameraSettings;
        SceneReferences sceneReferences = Game.SceneReferences;
        Vector3 inputDir = Vector3.zero;
        var wasDragging = cameraMovement.IsDraggingWithMouse;
        ButtonData secondaryDragButton = UISystem.GetButton(GameActions.Action.MiddleClick);
        ButtonData dragButton = UISystem.GetButton(GameActions.Action.Click);
        ButtonData buildingButton = UISystem.GetButton(GameActions.Action.RightClick);
        // Any navigation press cancels a forced camera move.
        bool stopForcedMovingPressed = inputAllowed && (UISystem.GetButton(GameActions.Action.NavigateX).Pressed(false) || UISystem.GetButton(GameActions.Action.NavigateY).Pressed(false));
        InteractionState currentState = world.StateManager.GetCurrentState();
        // Because && binds tighter than ||, this is true on a gamepad, or when the current
        // interaction state ignores mouse drag while click is held. In either case a click does
        // not start a drag.
        bool controlledWithGamepad = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad ||
                                     currentState.IgnoreMouseDrag && inputAllowed &&
                                     dragButton.Pressed(false);

        Vector2 mousePosition = UISystem.GetMousePosition();

        if (inputAllowed)
        {
            if (dragButton.PressedThisFrame(false) || secondaryDragButton.PressedThisFrame(false))
            {
                // Dragging starts only from a press that is not over UI, so clicks on panels never
                // grab the camera.
                if (!world.Input.IsOverUI && cameraMovement.CameraMode == CameraMode.Strategy)
                    cameraMovement.IsDraggingWithMouse = !controlledWithGamepad;
            }
        }

        if (cameraMovement.IsDraggingWithMouse)
        {
            if (!inputAllowed || dragButton.ReleasedThisFrame(false) || buildingButton.ReleasedThisFrame(false) || secondaryDragButton.ReleasedThisFrame(false))
                cameraMovement.IsDraggingWithMouse = false;
        }

        // Mouse interaction is toggled only when the drag state changes, and it is disabled while
        // dragging.
        if (wasDragging != cameraMovement.IsDraggingWithMouse)
        {
            UISystem.EnableMouseInteraction(world, !cameraMovement.IsDraggingWithMouse);
        }

        bool isMoving = false;
        if (cameraMovement.IsDraggingWithMouse)
        {
            // Both cursor positions are projected onto the y=0 plane, and the ground position
            // moves opposite to their difference, so the point under the cursor stays under it.
            // The step is capped at MaxPanSpeed per second.
            var firstPoint = ScreenToFlatworld(sceneReferences.Camera, ReInput.controllers.Mouse.screenPositionPrev);
            var secondPoint = ScreenToFlatworld(sceneReferences.Camera, mousePosition);
            var dif = secondPoint - firstPoint;
            dif = Vector3.ClampMagnitude(dif, settings.MaxPanSpeed * world.Time.UnscaledDeltaTime);
            cameraMovement.GroundPosition = cameraMovement.GroundPosition - dif;
            // Dragging also sets the target equal to the position, so the smoothing lerp below has
            // no gap to close and the drag feels direct.
            cameraMovement.GroundPositionTarget = cameraMovement.GroundPosition;
            RemoveForcedMoving(world);
        }
        else if (cameraMovement.IsForcedMoving)
        {
            // A tracked transform or worker is re-read every frame, so the camera follows the
            // target while it moves. A worker's 2D position maps x to world x and y to world z.
            if (cameraMovement.IsForcedMovingTarget)
            {
                cameraMovement.ForcedTargetPosition = cameraMovement.ForcedMovingTarget.transform.position;
            }
            else if (cameraMovement.ForcedMovingID != EntityID.None && cameraMovement.ForcedMovingID.Type == EntityType.Worker)
            {
                if (WorldUtil.GetWorker(world, cameraMovement.ForcedMovingID, out Worker worker))
                {
                    cameraMovement.ForcedTargetPosition = new Vector3(worker.Position.x, 0, worker.Position.y);
                }
            }

            Vector3 vector = cameraMovement.GroundPosition - cameraMovement.ForcedTargetPosition;

            // Speed comes from a curve over the remaining distance as a fraction of the bounds
            // diagonal. For example, 20 units left on a 500-unit diagonal evaluate the curve at
            // 0.04; the step is then capped at that speed times dt.
            vector = Vector3.ClampMagnitude(vector, settings.ForcedCameraMovmentDistanceSpeed.Evaluate(vector.magnitude / _diagonalDistance) * world.Time.UnscaledDeltaTime);
            cameraMovement.GroundPosition = cameraMovement.GroundPosition - vector;
            cameraMovement.GroundPositionTarget = cameraMovement.GroundPosition;

            // stop forced movement if target is reached or interaction key is pressed
            if ((cameraMovement.GroundPositionTarget == cameraMovement.ForcedTargetPosition && cameraMovement.ForcedMovingID == EntityID.None) || (buildingButton.Pressed(false) && inputAllowed) || stopForcedMovingPressed)
            {
                RemoveForcedMoving(world);
            }
        }
        else if (inputAllowed)
        {
            var dirX = UISystem.GetAxis2D(InputActionData.General_MoveCamera_Horizontal, InputActionData.General_MoveCamera_Vertical);
            inputDir = new Vector3(dirX.x, 0, dirX.y);
            // Stick input under the drift threshold counts as none; the hold timer resets, and
            // edge scrolling may take over.
            if (dirX.magnitude < Game.Settings.DeviceInputSettings.InputDriftThreshold)
            {
                _movementTime = 0f;
                // Scroll mit Screen-Kanten
                if (GameSettings.Instance.EdgeScrollEnabled
                    && 
                    Application.isFocused
                    &&
                    (mousePosition.x <= Game.Settings.DeviceInputSettings.PixelForEdgeScroll || 
                    mousePosition.y <= Game.Settings.DeviceInputSettings.PixelForEdgeScroll ||
                    mousePosition.x >= Screen.width - Game.Settings.DeviceInputSettings.PixelForEdgeScroll ||
                    mousePosition.y >= Screen.height - Game.Settings.DeviceInputSettings.PixelForEdgeScroll)
                    &&
                    UISystem.IsCameraZoomingAllowed())
                {
                    isMoving = true;
                    // Edge scrolling moves from the screen centre toward the cursor. For example,
                    // on a 1920×1080 screen with the mouse at (1919, 540), the vector is (959, 0,
                    // 0), which normalizes to (1, 0, 0).
                    inputDir = new Vector3(mousePosition.x, 0, mousePosition.y) - new Vector3(Screen.width / 2f, 0, Screen.height / 2f);
                    inputDir.Normalize();
                }
            }
            else
            {
                // Holding the stick near full deflection builds up _movementTime; partial
                // deflection drains it at twice the rate, never below 0.
                if (dirX.magnitude >= 0.95f)
                {
                    _movementTime += Time.unscaledDeltaTime;
                }
                else
                {
                    _movementTime = Mathf.Max(0, _movementTime - 2 * Time.unscaledDeltaTime);
                }
                isMoving = true;
            }
        }

        Vector3 moveSpeed = new Vector3(settings.PanSpeedHorizontal.Evaluate(cameraMovement.Zoom), 0, settings.PanSpeedVertical.Evaluate(cameraMovement.Zoom));
        
        if (isMoving)
        {
            // Speed is scaled up by the movement sensitivity curve and divided by a dampener
            // evaluated at the input magnitude.
            moveSpeed *= settings.ZoomSensitivityCurve.Evaluate(GameSettings.Instance.MovementSensitivity) / Game.Settings.DeviceInputSettings.GamepadMovementDampener.Evaluate(inputDir.magnitude);
            var inputMode = world.StateManager.GetCurrentMode();
            // In any gamepad interaction mode other than Standard, speed is reduced for precise
            // placement. After NoPlacementDampenerTime of full deflection the reduction fades out
            // over RemoveDampenerTime. For example, with 1 and 2 s and a _movementTime of 2 s, the
            // factor is halfway back to 1; Lerp clamps it at 1 after 3 s.
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && inputMode != InteractionMode.Standard)
            {
                float precisionMode = Game.Settings.DeviceInputSettings.GamepadPrecisionModeDampener.Evaluate(cameraMovement.Zoom);
                if (_movementTime > Game.Settings.DeviceInputSettings.NoPlacementDampenerTime)
                {
                    var remPlacementTime = (float) (_movementTime -
                                                    Game.Settings.DeviceInputSettings.NoPlacementDampenerTime);
                    var placementMod = remPlacementTime / Game.Settings.DeviceInputSettings.RemoveDampenerTime;
                    precisionMode = Mathf.Lerp(precisionMode, 1f, placementMod);

                }

                moveSpeed *= precisionMode;
            }
        }
        var moveVector = Vector3.Scale(inputDir, moveSpeed * world.Time.UnscaledDeltaTime);
        cameraMovement.GroundPositionTarget += moveVector;
        // The target is clamped to the bounds before smoothing, and the position after it. The
        // position lerps 6 × dt of the gap per frame, about 10% at 60 fps.
        cameraMovement.GroundPositionTarget = new Vector3(Mathf.Clamp(cameraMovement.GroundPositionTarget.x, settings.MinX, settings.MaxX), cameraMovement.GroundPositionTarget.y, Mathf.Clamp(cameraMovement.GroundPositionTarget.z, settings.MinZ, settings.MaxZ));
        cameraMovement.GroundPosition = Vector3.Lerp(cameraMovement.GroundPosition, cameraMovement.GroundPositionTarget, 6f * world.Time.UnscaledDeltaTime);
        cameraMovement.GroundPosition = new Vector3(Mathf.Clamp(cameraMovement.GroundPosition.x, settings.MinX, settings.MaxX), cameraMovement.GroundPosition.y, Mathf.Clamp(cameraMovement.GroundPosition.z, settings.MinZ, settings.MaxZ));

        CalculateStrategyCameraPosition(world, cameraMovement.Zoom, out Vector3 position, out Quaternion rotation);

        // Zoom above 1 while still in Strategy blends toward the animal view with the
        // Strategy-to-Animal curves at Zoom − 1. CameraTransitions must contain that pair, since
        // First throws otherwise.
        if (cameraMovement.Zoom > 1f)
        {
            var current = cameraMovement.Zoom - 1;
            var curve = settings.CameraTransitions.First(ct => ct.Source == CameraMode.Strategy && ct.Target == CameraMode.Animal);
            var distanceEvaluate = curve.DistanceCurve.Evaluate(current);
            var angleEvaluate = curve.AngleCurve.Evaluate(current);
            position = Vector3.Lerp(position, sceneReferences.AnimalViewCameraTarget.position, distanceEvaluate);
            rotation = Quaternion.Lerp(rotation, sceneReferences.AnimalViewCameraTarget.rotation, angleEvaluate);
        }
        sceneReferences.Camera.transform.position = position;
        sceneReferences.Camera.transform.rotation = rotation;
        world.CameraMovement.CurrentRotation = rotation;
    }

    /// <summary>
    /// Clears every forced-movement field together. ForcedMovingStartTime is set to double.MaxValue
    /// instead of a real time.
    /// </summary>
    public static void RemoveForcedMoving(World world)
    {
        world.CameraMovement.IsForcedMoving = false;
        world.CameraMovement.ForcedMovingID = EntityID.None;
        world.CameraMovement.ForcedMovingStartTime = double.MaxValue;
        world.CameraMovement.ForcedMovingTarget = null;
        world.CameraMovement.IsForcedMovingTarget = false;
    }

    /// <summary>
    /// Switches to Strategy if needed, then pulls the ground position toward the given 2D point,
    /// which maps x to world x and y to world z. Movement toward a point stops on arrival only when
    /// ForcedMovingID equals EntityID.None; otherwise it ends only through player input or
    /// RemoveForcedMoving.
    /// </summary>
    public static void MoveCameraTowardsOccupantPosition(World world, Vector2 position, EntityID follow = default)
    {
        if (world.CameraMovement.CameraMode != CameraMode.Strategy)
        {
            TransitionTo(world, CameraMode.Strategy);
        }
        world.CameraMovement.ForcedTargetPosition = new Vector3(position.x, 0, position.y);
        world.CameraMovement.IsForcedMoving = true;
        world.CameraMovement.ForcedMovingID = follow;
        world.CameraMovement.ForcedMovingStartTime = world.Time.Time;
    }

    /// <summary>
    /// Follows the transform's position every frame until forced movement is removed. Unlike the
    /// other entry points, it does not change the camera mode.
    /// </summary>
    public static void MoveCameraTowardsTransform(World world, EntityID id, Transform target)
    {
        world.CameraMovement.ForcedTargetPosition = target.position;
        world.CameraMovement.IsForcedMoving = true;
        world.CameraMovement.ForcedMovingID = id;
        world.CameraMovement.ForcedMovingTarget = target;
        world.CameraMovement.IsForcedMovingTarget = true;
    }

    /// <summary>
    /// The target is the centre of the occupant's footprint. For example, size 2×4 adds (1, 0, 2)
    /// to its corner. The mode switch to Strategy happens even if the occupant is not found.
    /// </summary>
    public static void MoveCameraTowardsOccupant(World world, FieldOccupantID id)
    {
        if (world.CameraMovement.CameraMode != CameraMode.Strategy)
        {
            TransitionTo(world, CameraMode.Strategy);
        }
        if (WorldUtil.GetFieldOccupant(world, id, out FieldOccupant occupant))
        {
            world.CameraMovement.ForcedTargetPosition = occupant.Position.ToWorldPosition + new Vector3((float)occupant.Settings.Size.X, 0, (float)occupant.Settings.Size.Y) / 2f;
            world.CameraMovement.IsForcedMoving = true;
            world.CameraMovement.ForcedMovingID = (EntityID)id;
        }
    }

    /// <summary>
    /// Restarts the shake at full duration; CalculateStrategyCameraPosition plays it down.
    /// </summary>
    public static void StartCameraShake(World world)
    {
        world.CameraMovement.RemainingCameraShakeTime = Game.Settings.CameraSettings.CameraShakeTime;
    }

    /// <summary>
    /// The camera sits at the distance given by the curve behind the ground position, along a view
    /// direction pitched down by the angle from the curve. For example, an angle of 45 and a
    /// distance of 10 give the ground position plus (0, 7.07, −7.07), before the height offset is
    /// added. Zoom is clamped to 0..1 first.
    /// </summary>
    private static void CalculateStrategyCameraPosition(World world, float zoom, out Vector3 position, out Quaternion rotation)
    {
        var cameraMovement = world.CameraMovement;
        var settings = Game.Settings.CameraSettings;

        // animate between camera positions
        float relativeZoom = Mathf.Clamp(zoom, 0f, 1f);
        float distance = settings.StrategyCameraDistance.Evaluate(relativeZoom);
        float angle = settings.StrategyCameraAngle.Evaluate(relativeZoom);

        float rad = angle * Mathf.Deg2Rad;
        // With an angle of 90 this is straight down, putting the camera directly above the ground
        // position.
        Vector3 dir = new Vector3(0f, -Mathf.Sin(rad), Mathf.Cos(rad));
        dir.Normalize();
        position = cameraMovement.GroundPosition - dir * distance;
        position = new Vector3(position.x, position.y + Game.Settings.CameraSettings.StrategyCameraHeightOffset, position.z);
        rotation = Quaternion.AngleAxis(angle, Vector3.right);

        // This calculation also consumes shake time using scaled DeltaTime, so each call during a
        // shake shortens it, including calls made only to compute a target pose.
        if (cameraMovement.RemainingCameraShakeTime > 0f)
        {
            cameraMovement.RemainingCameraShakeTime -= world.Time.DeltaTime;
            // Runs from 0 to 1 as the remaining time falls from CameraShakeTime to 0. For example,
            // 0.25 s left of 0.5 s gives 0.5.
            float time = Mathf.Clamp01(Mathf.InverseLerp(settings.CameraShakeTime, 0f, cameraMovement.RemainingCameraShakeTime));
            float x = settings.CameraShakeAnimationCurveX.Evaluate(time) * settings.CameraShakeAmplitude.x;
            float y = settings.CameraShakeAnimationCurveY.Evaluate(time) * settings.CameraShakeAmplitude.y;
            // The x/y offset is rotated by the pitch angle about the camera's right axis, so the
            // shake stays in screen directions.
            position = position + Quaternion.AngleAxis(angle, Game.SceneReferences.Camera.transform.right) * new Vector3(x, y);
        }
    }

    /// <summary>
    /// Intersects the screen ray with the y=0 plane. When the ray is parallel to the plane or
    /// points away from it, the method returns the origin.
    /// </summary>
    private static Vector3 ScreenToFlatworld(Camera camera, Vector3 screenPosition)
    {
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        Ray ray = camera.ScreenPointToRay(screenPosition);
        if (plane.Raycast(ray, out float dist))
        {
            return ray.GetPoint(dist);
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Uses the current Zoom as the starting point for the jump size.
    /// </summary>
    public static void TransitionTo(World world, CameraMode targetMode)
    {
        TransitionTo(world, targetMode, world.CameraMovement.Zoom);
    }

    /// <summary>
    /// Starts a transition to another mode. Requests for the current mode, or made while a
    /// transition runs, are ignored. The current pose and zoom are stored for HandleTransitions,
    /// which animates from them.
    /// </summary>
    public static void TransitionTo(World world, CameraMode targetMode, float sourceZoom)
    {
        // don't allow transition to same level
        if (world.CameraMovement.CameraMode == targetMode)
        {
            return;
        }

        if (world.CameraMovement.IsInCameraTransition)
        {
            return;
        }

        var sceneReferences = Game.SceneReferences;

        world.CameraMovement.IsInCameraTransition = true;
        // Ending a drag here restores mouse interaction, which the drag code would otherwise do
        // only on release.
        if (world.CameraMovement.IsDraggingWithMouse)
        {
            world.CameraMovement.IsDraggingWithMouse = false;
            UISystem.EnableMouseInteraction(world, true);
        }
        world.CameraMovement.OriginalPosition = sceneReferences.Camera.transform.position;
        world.CameraMovement.OriginalRotation = sceneReferences.Camera.transform.rotation;
        world.CameraMovement.OriginalZoom = world.CameraMovement.Zoom;

        // Remembers the strategy zoom when leaving Strategy, so that a later return goes back to
        // it.
        if (world.CameraMovement.CameraMode == CameraMode.Strategy)
            world.CameraMovement.StrategyCameraZoom = Mathf.Clamp01(world.CameraMovement.Zoom);

        world.CameraMovement.TargetCameraMode = targetMode;
        world.CameraMovement.SourceCameraMode = world.CameraMovement.CameraMode;

        switch (world.CameraMovement.TargetCameraMode)
        {
            case CameraMode.Strategy:
                // Jump size that scales the animation speed. For example, going from the Animal
                // threshold at 1.2 to Strategy at a remembered 0.4 gives 0.8; going from 0.4 to
                // Overview gives 2.6.
                world.CameraMovement.ZoomDistance = Mathf.Abs(world.CameraMovement.StrategyCameraZoom - sourceZoom);
                break;
            case CameraMode.Animal:
                world.CameraMovement.ZoomDistance = Mathf.Abs(2f - sourceZoom);
                break;
            case CameraMode.Overview:
                world.CameraMovement.ZoomDistance = Mathf.Abs(3f - sourceZoom);
                break;
        }

        var audio = Game.Settings.AudioSettings;
        // The sound is chosen by the difference in mode indices: a negative difference plays a
        // zoom-in sound, a positive one a zoom-out sound, with the short variant for a one-step
        // change and the long variant otherwise.
        int diff = (int)world.CameraMovement.TargetCameraMode - (int)world.CameraMovement.SourceCameraMode;
        if (diff < 0)
        {
            AudioSystem.PlaySoundEffect(diff == -1 ? audio.ZoomInShort : audio.ZoomInLong, Vector3.zero);
        }
        else if (diff > 0)
        {
            AudioSystem.PlaySoundEffect(diff == 1 ? audio.ZoomOutShort : audio.ZoomOutLong, Vector3.zero);
        }

        // Popups are closed, the input map is switched to the target mode, and the interaction
        // mode is reset to Standard as the transition starts, not when it ends.
        UISystem.CloseAllNonFullPopups(null, world);
        UISystem.SetSpecificGeneralInputActionMap(world.CameraMovement.TargetCameraMode);
        world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
    }
}
