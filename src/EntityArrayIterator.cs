using System;

/// <summary>
/// Walks the occupant store in index order, optionally filtered: while (it.Next()) use it.Current.
/// </summary>
public unsafe class EntityArrayIterator
{
    private readonly EntityArray _array;
    private readonly Func<FieldOccupant_Hot, bool> _filter;
    private int _index = -1;

    public FieldOccupant Current;

    public EntityArrayIterator(EntityArray array, Func<FieldOccupant_Hot, bool> filter = null)
    {
        _array = array;
        _filter = filter;
    }

    public bool Next()
    {
        while (++_index < _array.Count)
        {
            if (_filter == null || _filter(_array.Hot[_index]))
            {
                Current = _array.GetByIndex(_index);
                return true;
            }
        }

        Current = default;
        return false;
    }

    /// <summary>Starts the walk again from the first occupant.</summary>
    public void Reset()
    {
        _index = -1;
    }
}

public class EntityArrayIterator<T> : EntityArrayIterator
{
    public EntityArrayIterator(EntityArray array, Func<FieldOccupant_Hot, bool> filter = null) : base(array, filter)
    {
    }
}
