/// <summary>
/// Camera actions and axes (ids of GameActions.Action).
/// </summary>
public static class InputActionData
{
    /// <summary>
    /// Each constant is the id of the named GameActions.Action, fixed at compile time; the General_
    /// and Camera_ prefixes only group them.
    /// </summary>
    public const int General_CameraMode = GameActions.Action.SwitchView;
    public const int General_CameraZoom = GameActions.Action.Zoom;
    public const int General_MouseScroll = GameActions.Action.ScrollWheel;
    /// <summary>
    /// MoveX and MoveY serve as the two camera movement axes.
    /// </summary>
    public const int General_MoveCamera_Horizontal = GameActions.Action.MoveX;
    public const int General_MoveCamera_Vertical = GameActions.Action.MoveY;
    public const int Camera_SetGroundHeight = GameActions.Action.MoveToVillageView;
    public const int Camera_SetAnimalHeight = GameActions.Action.MoveToAnimalView;
    public const int Camera_SetOverviewHeight = GameActions.Action.MoveToWorldView;
}
