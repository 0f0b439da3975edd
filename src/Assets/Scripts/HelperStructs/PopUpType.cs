namespace Assets.Scripts.HelperStructs
{
    /// <summary>
    /// Input actions that open and close a pop-up (PopUpComponent.InitPopUp), named by the pop-up.
    /// </summary>
    public static class PopUpType
    {
        public const int Glossary = GameActions.Action.OpenGlossary;
    }
}
