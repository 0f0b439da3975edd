/// <summary>
/// In-game pointer and time actions (ids of GameActions.Action).
/// </summary>
public static class InputAction
{
    /// <summary>
    /// Values are copied from GameActions.Action at compile time, so callers comparing ids against
    /// either name get the same result.
    /// </summary>
    public const int ActionPrimary = GameActions.Action.Click;
    public const int ActionSecondary = GameActions.Action.RightClick;
    public const int ActionReverse = GameActions.Action.NegateToolAction;
    public const int Close = GameActions.Action.Cancel;
    public const int ToggleMenu = GameActions.Action.SelectTopBar;
    /// <summary>
    /// The three time constants keep the id of their GameActions.Action counterpart, not a value of
    /// their own.
    /// </summary>
    public const int ResetTime = GameActions.Action.NormalSpeed;
    public const int IncreaseTime = GameActions.Action.MoreSpeed;
    public const int DecreaseTime = GameActions.Action.MaxSpeed;
    public const int OpenGlossary = GameActions.Action.OpenGlossary;
}
