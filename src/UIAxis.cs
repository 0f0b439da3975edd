/// <summary>
/// Scroll axes of the panels (ids of GameActions.Action).
/// </summary>
public static class UIAxis
{
    public const int MouseWheel = GameActions.Action.ScrollWheel;
    public const int ScrollVertical = GameActions.Action.SelectionRSVertical;
    public const int Vertical = GameActions.Action.NavigateY;
}
