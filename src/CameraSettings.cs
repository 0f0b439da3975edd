/*
 * Holds camera and lighting tuning values for a ScriptableObject asset, plus a static check on a
 * list of camera mode transitions. Most fields are inspector data with no logic here.
 * CameraTransitions holds CameraTransitionSetting entries, each describing one directed change
 * between two CameraMode values. Validate checks that such a list covers every ordered pair of the
 * Animal, Strategy and Overview modes.
 */
using System.Collections.Generic;
using TalraDor.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "CameraSettings", menuName = "Camera & Lighting Settings")]
public class CameraSettings : ScriptableObject
{
    public float MouseWheelTransitionResistance;
    public float WorldMapCameraSwitchThreshold;
    public float MinX;
    public float MaxX;
    public float MinZ;
    public float MaxZ;
    public InterpolationCurve PanSpeedHorizontal;
    public InterpolationCurve PanSpeedVertical;
    public InterpolationCurve StrategyCameraAngle;
    public InterpolationCurve StrategyCameraDistance;
    public float StrategyCameraHeightOffset;
    /// <summary>
    /// Field initializers only set the starting values of a newly created asset; values saved in
    /// the asset replace them.
    /// </summary>
    public float KeyboardZoomSpeed = 1f;
    public float ManualZoomSmoothing = 5f;
    public float MaxPanSpeed = 100f;
    public InterpolationCurve ForcedCameraMovmentDistanceSpeed;
    public AnimationCurve OverviewDistancePlaneCurve;
    public AnimationCurve OverviewHeightCurve;
    public float OverviewTargetHeightClose;
    public float OverviewTargetHeightFar;
    public AnimationCurve ZoomSensitivityCurve;
    public List<CameraTransitionSetting> CameraTransitions;
    public AnimationCurve ShadowDistanceCurve;
    public AnimationCurve LightIntensityCurve;
    public AnimationCurve FarClipPlaneCurve;
    public AnimationCurve FogDistanceMultiplierCurve;
    public AnimationCurve WorldMapUITransparencyCurve;
    public AnimationCurve StrategyUITransparencyCurve;
    public AnimationCurve AnimalUITransparencyCurve;
    public float CameraShakeTime;
    public Vector2 CameraShakeAmplitude;
    public AnimationCurve CameraShakeAnimationCurveX;
    public AnimationCurve CameraShakeAnimationCurveY;

    /// <summary>
    /// Checks the six required transitions in a fixed order and stops at the first missing one,
    /// writing its message. A list lacking both Animal to Overview and Overview to Animal therefore
    /// reports only Animal to Overview. A null list fails with its own message, and extra or
    /// duplicate entries are allowed. The message is left unchanged when the method returns true.
    /// </summary>
    public static bool Validate(List<CameraTransitionSetting> data, ref string message)
    {
        if (data == null)
        {
            message = "Camera Transitions needed";
            return false;
        }

        if (!data.Any((CameraTransitionSetting ct) => (ct.Source == CameraMode.Animal && ct.Target == CameraMode.Overview)))
        {
            message = "Animal -> Overview transition needed";
            return false;
        }

        if (!data.Any((CameraTransitionSetting ct) => (ct.Source == CameraMode.Animal && ct.Target == CameraMode.Strategy)))
        {
            message = "Animal -> Strategy transition needed";
            return false;
        }

        if (!data.Any((CameraTransitionSetting ct) => (ct.Source == CameraMode.Strategy && ct.Target == CameraMode.Animal)))
        {
            message = "Strategy -> Animal transition needed";
            return false;
        }

        if (!data.Any((CameraTransitionSetting ct) => (ct.Source == CameraMode.Strategy && ct.Target == CameraMode.Overview)))
        {
            message = "Strategy -> Overview transition needed";
            return false;
        }

        if (!data.Any((CameraTransitionSetting ct) => (ct.Source == CameraMode.Overview && ct.Target == CameraMode.Strategy)))
        {
            message = "Overview -> Strategy transition needed";
            return false;
        }

        if (!data.Any((CameraTransitionSetting ct) => (ct.Source == CameraMode.Overview && ct.Target == CameraMode.Animal)))
        {
            message = "Overview -> Animal transition needed";
            return false;
        }

        return true;
    }
}

[System.Serializable]
public class CameraTransitionSetting
{
    /// <summary>
    /// Source and Target form the pair that Validate searches on; nothing here stops two entries
    /// from sharing the same pair.
    /// </summary>
    public CameraMode Source;
    public CameraMode Target;
    public AnimationCurve AngleCurve;
    public AnimationCurve DistanceCurve;
    public float Speed;

    public bool HasAutomaticTransition;
    public EThresholdType ThresholdCheck;
    public float Threshold;
}
