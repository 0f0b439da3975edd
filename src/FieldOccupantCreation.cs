/// <summary>
/// An occupant to be created (World.CreateFieldOccupantQueue): its id is reserved up front, the
/// occupant is built from these values at the start of the next occupant update.
/// </summary>
public class FieldOccupantCreation
{
    public FieldOccupantID ID;
    public OccupantSettings Settings;
    public GridPosition Position;
    public FieldOccupantState State;
    /// <summary>Derive the random seed from the id instead of Seed.</summary>
    public bool SeedFromId;
    public int Seed;
    public bool HasVariants;
    public ushort[] Variants;
    public float GrowthModifier;
    public bool MarkedForCollection;
    public bool CollectionJobTaken;
    public byte Priority;
    public int PeerAmount;
    /// <summary>For a resource stack: what it holds, how much, and its slot priority.</summary>
    public ResourceID StackedResource;
    public int StackAmount;
    public Priority StackPriority;
}
