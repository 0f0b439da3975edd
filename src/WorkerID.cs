/*
 * Wraps a worker's ushort id with value equality, hashing and conversion to EntityID, where 0
 * means None.
 */
using System;

/// <summary>
/// Id of a worker. 0 is None.
/// </summary>
[Serializable]
public struct WorkerID : IEquatable<WorkerID>
{
    public static readonly WorkerID None = default;

    public ushort ID;

    public WorkerID(ushort id)
    {
        ID = id;
    }

    public EntityID ToEntityID => new EntityID(ID, EntityType.Worker);

    /// <summary>
    /// Id 0 converts to EntityID.None, not to a worker entity with id 0.
    /// </summary>
    public static implicit operator EntityID(WorkerID id) => id.ID == 0 ? EntityID.None : id.ToEntityID;
    public static bool operator ==(WorkerID a, WorkerID b) => a.ID == b.ID;
    public static bool operator !=(WorkerID a, WorkerID b) => a.ID != b.ID;

    public bool Equals(WorkerID other) => ID == other.ID;
    public override bool Equals(object obj) => obj is WorkerID other && other.ID == ID;
    /// <summary>
    /// The id itself is the hash, so equal ids hash alike.
    /// </summary>
    public override int GetHashCode() => ID;
    public override string ToString() => ID.ToString();
}
