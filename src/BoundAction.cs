/// <summary>
/// Gamepad shortcuts of the occupant detail buttons (ids of GameActions.Action).
/// </summary>
public static class BoundAction
{
    public const int Decline = GameActions.Action.Special1;
    public const int Back = GameActions.Action.Delete;
    public const int Harvest = GameActions.Action.HarvestTool;
    public const int UnSelect = GameActions.Action.Cancel;
    public const int FetchResources = GameActions.Action.Special2;
    public const int Priority = GameActions.Action.PriorityTool;
}
