namespace GameActions
{
    /// <summary>
    /// Actions every menu uses (ids of GameActions.Action).
    /// </summary>
    public static class CommonControls
    {
        public const int UICancel = Action.Cancel;
    }
}
