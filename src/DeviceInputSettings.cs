/*
 * Holds tunable input values as an asset: two interpolation curves for gamepad movement and
 * precision mode, plus thresholds, scroll and zoom factors, an edge-scroll pixel margin and timing
 * values, each with a default.
 */
using UnityEngine;

public class DeviceInputSettings: ScriptableObjectGUID
{
    public InterpolationCurve GamepadMovementDampener;
    public InterpolationCurve GamepadPrecisionModeDampener;

    public float StrengthTresholdVertical = 0.2f;
    public int GamepadScrollMultiplier = 100;
    public float DefaultScrollSensitivity = 50.0f;
    public int GamepadZoomDampener = 500;
    public float PixelForEdgeScroll = 20.0f;
    public float NoPlacementDampenerTime = 2.0f;

    public float ButtonHeldResetTime = 0.5f;
    public float ButtonHeldFastResetTime = 2.0f;
    public float RemoveDampenerTime = 2;
    public float InputDriftThreshold = 0.1f;
}
