/// <summary>
/// Life cycle of an occupant. Stored as a byte in saves.
/// </summary>
public enum FieldOccupantState : byte
{
    None,
    Blueprint,
    MaterialGather,
    Construction,
    Complete,
    Deconstruction,
    Destroyed,
    CleanConstructionSite,
    Damaged,
    Delete,
    AsNature,
    Rebuilding
}
