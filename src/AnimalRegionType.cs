/// <summary>
/// Region of the creature's back; World.AnimalRegions is indexed by it.
/// </summary>
public enum AnimalRegionType : byte
{
    FullAnimal
}
