/*
 * Integer constants for input actions, action categories, controller layouts and players. Action
 * holds one constant per action, each tagged through Rewired.Dev's ActionIdFieldInfo with a
 * category and friendly name. It also has a few untagged aliases that reuse those ids under other
 * names. Category, Layout and Player hold plain ids with no attributes, apart from Player's
 * PlayerIdFieldInfo. Every member is a compile-time constant, so code that uses one has the number
 * built in when it compiles.
 */
using Rewired.Dev;
using UnityEngine;

namespace GameActions
{
    /// <summary>
    /// Static holder of action ids. The values are not assigned in source order and leave gaps (17,
    /// 18, 27 and 30 are among the unused ones), so the next free id cannot be read off the last
    /// constant; check the whole list before adding one.
    /// </summary>
    public static class Action
    {
        // Names the panels use for the actions above.
        public const int Focus = FocusMenu;
        /// <summary>
        /// Each alias is a const copying another const's value, which C# allows even when the
        /// target is declared further down. An alias and its target are the same number: InGameMenu
        /// and OpenSettingsMenu are both 61, and ToggleTechTree and OpenResearchTree are both 8. A
        /// switch therefore cannot have a case for both.
        /// </summary>
        public const int InGameMenu = OpenSettingsMenu;
        public const int ToggleWorkerManagement = OpenWorkerManagement;
        public const int ToggleTechTree = OpenResearchTree;
        public const int ToolHarvest = HarvestTool;
        public const int ToolPriority = PriorityTool;
        public const int ToolDestroy = DeconstructionTool;
        public const int ToolDisable = DisableTool;
        public const int ToolRepair = RepairTool;
        /// <summary>
        /// These three map onto the Menu and Default ids: UI_Subaction_RB is CategoryRight (41),
        /// Menu_LB is CategoryLeft (42) and Menu_Back is Back (57).
        /// </summary>
        public const int UI_Subaction_RB = CategoryRight;
        public const int Menu_LB = CategoryLeft;
        public const int Menu_Back = Back;

        #region General
        /// <summary>
        /// ActionIdFieldInfo from Rewired.Dev attaches a category name and a friendly name to the
        /// id below it. The friendly name need not match the field name: Zoom is listed as
        /// ViewZoom.
        /// </summary>
        [ActionIdFieldInfo(categoryName="General", friendlyName="ViewZoom")]
        public const int Zoom = 0;

        [ActionIdFieldInfo(categoryName="General", friendlyName="SelectResourceBar")]
        public const int SelectResourceBar = 1;

        [ActionIdFieldInfo(categoryName="General", friendlyName="SelecetSideBar")]
        public const int SelectSideBar = 2;

        [ActionIdFieldInfo(categoryName="General", friendlyName="SelectTopBar")]
        public const int SelectTopBar = 3;

        /// <summary>
        /// Id 12 is declared between 3 and 4, because ids follow no source order; go by the number,
        /// not the position.
        /// </summary>
        [ActionIdFieldInfo(categoryName="General", friendlyName="SelectAnimalState")]
        public const int SelectAnimalState = 12;

        [ActionIdFieldInfo(categoryName="General", friendlyName="Pause")]
        public const int Pause = 4;

        [ActionIdFieldInfo(categoryName="General", friendlyName="NormalSpeed")]
        public const int NormalSpeed = 5;

        [ActionIdFieldInfo(categoryName="General", friendlyName="MoreSpeed")]
        public const int MoreSpeed = 6;

        [ActionIdFieldInfo(categoryName="General", friendlyName="MaxSpeed")]
        public const int MaxSpeed = 7;

        [ActionIdFieldInfo(categoryName="General", friendlyName="OpenResearchTree")]
        public const int OpenResearchTree = 8;

        [ActionIdFieldInfo(categoryName="General", friendlyName="OpenGlossary")]
        public const int OpenGlossary = 14;

        [ActionIdFieldInfo(categoryName="General", friendlyName="OpenWorkerManagement")]
        public const int OpenWorkerManagement = 71;

        [ActionIdFieldInfo(categoryName="General", friendlyName="OpenRingMenu")]
        public const int OpenRingMenu = 25;

        [ActionIdFieldInfo(categoryName="General", friendlyName="OpenSettingsMenu")]
        public const int OpenSettingsMenu = 61;

        [ActionIdFieldInfo(categoryName="General", friendlyName="OpenUserReport")]
        public const int OpenUserReport = 62;

        [ActionIdFieldInfo(categoryName="General", friendlyName="SwitchView")]
        public const int SwitchView = 15;

        [ActionIdFieldInfo(categoryName="General", friendlyName="MoveToVillageView")]
        public const int MoveToVillageView = 9;

        [ActionIdFieldInfo(categoryName="General", friendlyName="MoveToAnimalView")]
        public const int MoveToAnimalView = 10;

        [ActionIdFieldInfo(categoryName="General", friendlyName="MoveToWorldView")]
        public const int MoveToWorldView = 11;

        [ActionIdFieldInfo(categoryName="General", friendlyName="Reset")]
        public const int Reset = 13;

        [ActionIdFieldInfo(categoryName="General", friendlyName="HideHUD")]
        public const int HideHUD = 16;

        [ActionIdFieldInfo(categoryName="General", friendlyName="FocusMenu")]
        public const int FocusMenu = 31;

        [ActionIdFieldInfo(categoryName="General", friendlyName="MoveX")]
        public const int MoveX = 67;

        [ActionIdFieldInfo(categoryName="General", friendlyName="MoveY")]
        public const int MoveY = 68;
        #endregion

        #region VillageView
        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="OpenBuildingMenu")]
        public const int OpenBuildingMenu = 19;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="HarvestTool")]
        public const int HarvestTool = 20;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="PriorityTool")]
        public const int PriorityTool = 21;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="DeconstructionTool")]
        public const int DeconstructionTool = 22;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="DisableTool")]
        public const int DisableTool = 23;

        /// <summary>
        /// RepairTool takes 79, the highest id in the class, while the other tools run from 20 to
        /// 23.
        /// </summary>
        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="RepairTool")]
        public const int RepairTool = 79;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="CancelToolAction")]
        public const int CancelToolAction = 74;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="NegateToolAction")]
        public const int NegateToolAction = 24;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="VillageZoom")]
        public const int VillageZoom = 26;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="FocusIdleBuilding")]
        public const int FocusIdleBuilding = 28;

        [ActionIdFieldInfo(categoryName="VillageView", friendlyName="FocusFlagBuilding")]
        public const int FocusFlagBuilding = 29;
        #endregion

        #region AnimalView
        [ActionIdFieldInfo(categoryName="AnimalView", friendlyName="OpenAnimalInteraction")]
        public const int OpenAnimalInteraction = 78;
        #endregion

        /// <summary>
        /// From here on the constants sit outside any region and carry the category names Menu or
        /// Default, interleaved. For example, NavigateX (Default, 49) falls between SelectItem and
        /// SelectionHorizontal, which are both Menu.
        /// </summary>
        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectCategory")]
        public const int SelectCategory = 33;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectItem")]
        public const int SelectItem = 34;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="NavigateX")]
        public const int NavigateX = 49;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectionHorizontal")]
        public const int SelectionHorizontal = 37;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectionVertical")]
        public const int SelectionVertical = 66;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectRight")]
        public const int SelectRight = 39;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectTop")]
        public const int SelectTop = 72;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectLeft")]
        public const int SelectLeft = 40;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectBottom")]
        public const int SelectBottom = 73;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="CategoryRight")]
        public const int CategoryRight = 41;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="CategoryLeft")]
        public const int CategoryLeft = 42;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="NavigateY")]
        public const int NavigateY = 63;

        /// <summary>
        /// Point (50) and Click through Cancel (51 to 58) hold consecutive ids.
        /// </summary>
        [ActionIdFieldInfo(categoryName="Default", friendlyName="Point")]
        public const int Point = 50;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectionRSVertical")]
        public const int SelectionRSVertical = 76;

        [ActionIdFieldInfo(categoryName="Menu", friendlyName="SelectionRSHorizontal")]
        public const int SelectionRSHorizontal = 77;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="Click")]
        public const int Click = 51;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="ScrollWheel")]
        public const int ScrollWheel = 52;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="MiddleClick")]
        public const int MiddleClick = 53;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="RightClick")]
        public const int RightClick = 54;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="Submit")]
        public const int Submit = 55;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="Delete")]
        public const int Delete = 56;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="Back")]
        public const int Back = 57;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="Cancel")]
        public const int Cancel = 58;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="Special1")]
        public const int Special1 = 69;

        [ActionIdFieldInfo(categoryName="Default", friendlyName="Special2")]
        public const int Special2 = 70;

        /// <summary>
        /// None is -1, below every tagged id (the lowest is Zoom at 0), and it has no
        /// ActionIdFieldInfo. It can therefore stand for no action without colliding with any
        /// tagged id.
        /// </summary>
        public const int None = -1;
    }

    /// <summary>
    /// Category ids as plain constants with no attribute. They skip 1, 11 and 13. Their names do
    /// not all match the categoryName strings used on Action: there is no Menu constant, and
    /// GeneralAdaptive, Zoom and others are named by no tagged action.
    /// </summary>
    public static class Category
    {
        public const int Default = 0;
        public const int General = 2;
        public const int GeneralAdaptive = 7;
        public const int GeneralOnlyNoMenu = 14;
        public const int MenuMovement = 3;
        public const int VillageView = 4;
        public const int AnimalView = 5;
        public const int WorldView = 6;
        public const int PopupActions = 8;
        public const int MenuFocus = 9;
        public const int Zoom = 10;
        public const int Movement = 12;
    }

    /// <summary>
    /// Layout ids grouped by controller kind. Every group has only Default = 0, so the same number
    /// means a different layout depending on whether it is read as Keyboard, Mouse, Joystick or
    /// CustomController.
    /// </summary>
    public static class Layout
    {
        public static class Keyboard
        {
            public const int Default = 0;
        }

        public static class Mouse
        {
            public const int Default = 0;
        }

        public static class Joystick
        {
            public const int Default = 0;
        }

        public static class CustomController
        {
            public const int Default = 0;
        }
    }

    /// <summary>
    /// Player ids, tagged with PlayerIdFieldInfo like the action ids: Player0 is 0 and System sits
    /// far away at 9999999.
    /// </summary>
    public static class Player
    {
        [PlayerIdFieldInfo(friendlyName="Player")]
        public const int Player0 = 0;

        [PlayerIdFieldInfo(friendlyName="System")]
        public const int System = 9999999;
    }
}
