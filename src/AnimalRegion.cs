/// <summary>
/// The cells of one region of the creature's back (World.AnimalRegions, indexed by
/// AnimalRegionType): as a list and as a [x, y] mask.
/// </summary>
public class AnimalRegion
{
    public AnimalRegionType Type;
    public GridPosition[] Positions;
    public bool[,] Mask;
}
