/// <summary>
/// What an EntityID points at. Stored in one byte of the picking colour.
/// </summary>
public enum EntityType : byte
{
    None,
    FieldOccupant,
    Worker
}
