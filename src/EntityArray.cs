using System;
using System.Runtime.InteropServices;

/// <summary>
/// The occupant store: hot and cold parts in two parallel native arrays (same index), packed
/// densely (a delete moves the last occupant into the freed slot), plus an id -> index table.
/// Ids are reserved first (ReserveEntityID) and filled later (CreateEntity), so a creation can be
/// queued while its id is already known.
/// </summary>
public unsafe class EntityArray : IDisposable
{
    /// <summary>Ids are ushort and 0 is None.</summary>
    public const int MaxEntities = ushort.MaxValue;

    public FieldOccupant_Hot* Hot;
    public FieldOccupant_Cold* Cold;
    public int Count;

    private readonly int[] _indexOfId = new int[MaxEntities + 1];
    private readonly bool[] _reserved = new bool[MaxEntities + 1];
    private ushort _nextId = 1;

    public EntityArray()
    {
        Hot = (FieldOccupant_Hot*) NativeMemory.AllocZeroed((nuint) MaxEntities, (nuint) sizeof(FieldOccupant_Hot));
        Cold = (FieldOccupant_Cold*) NativeMemory.AllocZeroed((nuint) MaxEntities, (nuint) sizeof(FieldOccupant_Cold));
        for (int i = 0; i < _indexOfId.Length; i++)
            _indexOfId[i] = -1;
    }

    public FieldOccupant GetByIndex(int index)
    {
        return new FieldOccupant(Hot + index, Cold + index);
    }

    public bool TryGet(FieldOccupantID id, out FieldOccupant occupant)
    {
        if (id.ID == 0 || _indexOfId[id.ID] < 0)
        {
            occupant = default;
            return false;
        }

        occupant = GetByIndex(_indexOfId[id.ID]);
        return true;
    }

    /// <summary>
    /// Takes an unused id without creating the occupant. Throws when all ids are in use.
    /// </summary>
    public FieldOccupantID ReserveEntityID()
    {
        for (int tries = 0; tries < MaxEntities; tries++)
        {
            var id = _nextId;
            _nextId = _nextId == MaxEntities ? (ushort) 1 : (ushort) (_nextId + 1);
            if (!_reserved[id] && _indexOfId[id] < 0)
            {
                _reserved[id] = true;
                return new FieldOccupantID(id);
            }
        }

        throw new InvalidOperationException("No free field occupant id left");
    }

    /// <summary>
    /// Gives back a reserved id that was not used.
    /// </summary>
    public void FreeEntityID(FieldOccupantID id)
    {
        _reserved[id.ID] = false;
    }

    /// <summary>
    /// Creates a zeroed occupant under a reserved (or unused) id and returns it with its ID set.
    /// </summary>
    public FieldOccupant CreateEntity(FieldOccupantID id)
    {
        if (id.ID == 0 || _indexOfId[id.ID] >= 0)
            throw new InvalidOperationException($"Field occupant id {id.ID} is not free");
        if (Count >= MaxEntities)
            throw new InvalidOperationException("Too many field occupants");

        _reserved[id.ID] = false;
        var index = Count++;
        Hot[index] = default;
        Cold[index] = default;
        Hot[index].ID = id;
        _indexOfId[id.ID] = index;
        return GetByIndex(index);
    }

    public void DeleteEntity(FieldOccupantID id)
    {
        if (id.ID == 0)
            return;
        var index = _indexOfId[id.ID];
        if (index < 0)
            return;

        var last = Count - 1;
        if (index != last)
        {
            Hot[index] = Hot[last];
            Cold[index] = Cold[last];
            _indexOfId[Hot[index].ID.ID] = index;
        }

        Hot[last] = default;
        Cold[last] = default;
        _indexOfId[id.ID] = -1;
        Count--;
    }

    public EntityArrayIterator<FieldOccupant> GetIterator(Func<FieldOccupant_Hot, bool> filter = null)
    {
        return new EntityArrayIterator<FieldOccupant>(this, filter);
    }

    public void Dispose()
    {
        if (Hot != null)
            NativeMemory.Free(Hot);
        if (Cold != null)
            NativeMemory.Free(Cold);
        Hot = null;
        Cold = null;
        Count = 0;
    }
}
