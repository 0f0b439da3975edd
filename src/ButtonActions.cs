/// <summary>
/// Focus toggles of the creature status panel (ids of GameActions.Action).
/// </summary>
public static class ButtonActions
{
    public const int ActionType1 = GameActions.Action.SelectAnimalState;
}
