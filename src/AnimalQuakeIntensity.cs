/// <summary>
/// Three strength levels of a creature quake, from Low to High.
/// </summary>
public enum AnimalQuakeIntensity : byte
{
    Low,
    Medium,
    High
}
