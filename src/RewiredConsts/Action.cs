namespace RewiredConsts
{
    /// <summary>
    /// Gamepad face buttons of the UI (ids of GameActions.Action).
    /// </summary>
    public static class Action
    {
        public const int UI_North = GameActions.Action.Special2;
    }
}
