/// <summary>
/// Global shortcuts (ids of GameActions.Action).
/// </summary>
public static class InputMap
{
    public const int PauseGame = GameActions.Action.Pause;
}
