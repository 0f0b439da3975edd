/// <summary>
/// Buttons of the in-game panels (ids of GameActions.Action).
/// </summary>
public static class UIButton
{
    public const int UIRotateInformation = GameActions.Action.SelectSideBar;
    public const int MouseUseAction = GameActions.Action.Click;
    public const int Plus = GameActions.Action.SelectRight;
    public const int Minus = GameActions.Action.SelectLeft;
}
