/// <summary>
/// The tool or mode the player interacts with the world in (InteractionStateManager holds one
/// state per mode).
/// </summary>
public enum InteractionMode : byte
{
    Standard,
    UI,
    PlaceBuilding,
    PlaceRoad,
    PlacePlot,
    CollectionTool,
    DestructionTool,
    CancelTool,
    DisableTool,
    RepairTool,
    Priority,
    UI_WorldMapLocation,
    Game,
    Cheat_PaintGround,
    Cheat_PlaceWorker,
    // The building menu's names for the two placement modes.
    PlacingBuilding = PlaceBuilding,
    PlacingRoad = PlaceRoad
}
