using UnityEngine;

/// <summary>
/// Camera state of a world: the ground point and zoom the strategy camera looks at, the view
/// mode with its transitions, forced moves (follow an occupant, worker or transform) and shake.
/// </summary>
public class CameraMovement
{
    public CameraMode CameraMode;
    public CameraMode SourceCameraMode;
    public CameraMode TargetCameraMode;
    public bool IsInCameraTransition;
    public bool MovementDisabled;
    public bool IsDraggingWithMouse;

    public Vector3 GroundPosition;
    public Vector3 GroundPositionTarget;
    public float Zoom;
    public float ZoomTarget;
    public float ZoomDistance = 1f;
    public float StrategyCameraZoom;
    public Quaternion CurrentRotation = Quaternion.identity;

    public Vector3 OriginalPosition;
    public Quaternion OriginalRotation = Quaternion.identity;
    public float OriginalZoom;

    public bool IsForcedMoving;
    public EntityID ForcedMovingID;
    public double ForcedMovingStartTime = double.MaxValue;
    public Vector3 ForcedTargetPosition;
    public Transform ForcedMovingTarget;
    public bool IsForcedMovingTarget;

    public float RemainingCameraShakeTime;
    public Matrix4x4 PauseWorldToScreenMatrix;
}
