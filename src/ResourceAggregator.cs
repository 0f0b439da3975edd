/// <summary>
/// Amounts of several resources gathered for one occupant (e.g. what a mission building holds of
/// the mission's costs).
/// </summary>
public class ResourceAggregator
{
    public struct Entry
    {
        public ResourceID resourceID;
        public int amount;
    }

    public FieldOccupantID Occupant;
    public Entry[] Resources;

    public ResourceAggregator(FieldOccupantID occupant, int count)
    {
        Occupant = occupant;
        Resources = new Entry[count];
    }
}
