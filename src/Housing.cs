/// <summary>
/// Housing state of a building (FieldOccupant_Cold.Housing).
/// </summary>
public struct Housing
{
    /// <summary>Beds the building offers while complete.</summary>
    public byte Positions;
    public float CalculatedQuality;
}
