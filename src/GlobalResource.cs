/// <summary>
/// Totals of one resource over all resource slots of a world (World.GlobalResources, indexed by
/// ResourceID). Kept up to date by every ResourceSlot change.
/// </summary>
public struct GlobalResource
{
    /// <summary>Everything stored in any slot.</summary>
    public int ResourceAmount;
    /// <summary>Capacity of all input slots.</summary>
    public int StorageAmount;
    /// <summary>Unreserved amount that output slots offer for transport.</summary>
    public int FreeResourceAmount;
    /// <summary>Unreserved free space that input slots offer.</summary>
    public int FreeStorageAmount;
}
