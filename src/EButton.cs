/// <summary>
/// Buttons of the menu panels (ids of GameActions.Action).
/// </summary>
public static class EButton
{
    public const int cancel = GameActions.Action.Cancel;
}
