using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks over cells and occupants of the grid. Every iterator is clipped to the grid, so callers
/// may pass rectangles that reach past the map edge, and each can be enumerated several times.
/// </summary>
public static class WorldIterators
{
    /// <summary>
    /// Every cell from start with size cells along each axis, column by column.
    /// </summary>
    public static GridRectIterator GridRect(World world, GridPosition start, GridPosition size)
    {
        return new GridRectIterator(world, start, size);
    }

    public static GridRectIterator GridRect(World world, GridRect rect)
    {
        return new GridRectIterator(world, rect.Start, rect.Size);
    }

    /// <summary>
    /// Every cell within radius of the footprint (position, size); the distance is measured from
    /// the footprint's edge, so radius 0 gives the footprint itself. A size of 0 counts as one
    /// cell. With excludeFootprint the footprint cells are left out.
    /// </summary>
    public static GridCircleIterator GridCircle(World world, GridPosition position, GridPosition size, int radius, bool excludeFootprint)
    {
        return new GridCircleIterator(world, position, size, radius, excludeFootprint);
    }

    /// <summary>
    /// The occupants standing on the cells of the rect, each once. Construction sites that have
    /// not claimed their cells yet are not reached.
    /// </summary>
    public static OccupantRectIterator OccupantRect(World world, GridPosition start, GridPosition size)
    {
        return new OccupantRectIterator(world, GridRect(world, start, size), null, false);
    }

    /// <summary>
    /// Like OccupantRect, but every cell is also checked for a construction site placed on it.
    /// </summary>
    public static OccupantRectIterator OccupantRectCheckEveryField(World world, GridPosition start, GridPosition size)
    {
        return new OccupantRectIterator(world, GridRect(world, start, size), null, true);
    }

    /// <summary>
    /// Buildings on the cells of the rect, including construction sites on them.
    /// </summary>
    public static OccupantRectIterator BuildingRect(World world, GridPosition start, GridPosition size)
    {
        return new OccupantRectIterator(world, GridRect(world, start, size), OccupantType.Building, true);
    }

    public static OccupantRectIterator PlantRect(World world, GridPosition start, GridPosition size)
    {
        return new OccupantRectIterator(world, GridRect(world, start, size), OccupantType.Plant, false);
    }

    /// <summary>
    /// The occupants around a footprint within radius, without the ones on the footprint itself.
    /// </summary>
    public static OccupantRectIterator OccupantCircle(World world, GridPosition position, GridPosition size, int radius)
    {
        return new OccupantRectIterator(world, GridCircle(world, position, size, radius, true), null, false);
    }

    public static OccupantRectIterator PlantCircle(World world, GridPosition position, GridPosition size, int radius)
    {
        return new OccupantRectIterator(world, GridCircle(world, position, size, radius, true), OccupantType.Plant, false);
    }

    /// <summary>
    /// Every occupant of the world in store order: while (it.Next()) use it.Current.
    /// </summary>
    public static EntityArrayIterator<FieldOccupant> AllOccupants(World world)
    {
        return world.FieldOccupants.GetIterator();
    }
}

public class GridRectIterator : IEnumerable<GridPosition>
{
    private readonly int _minX, _minY, _maxX, _maxY;

    public GridRectIterator(World world, GridPosition start, GridPosition size)
    {
        _minX = Mathf.Max(0, start.X);
        _minY = Mathf.Max(0, start.Y);
        _maxX = Mathf.Min(world.GridWidth, start.X + size.X);
        _maxY = Mathf.Min(world.GridHeight, start.Y + size.Y);
    }

    public IEnumerator<GridPosition> GetEnumerator()
    {
        for (var x = _minX; x < _maxX; x++)
        {
            for (var y = _minY; y < _maxY; y++)
            {
                yield return new GridPosition(x, y);
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

public class GridCircleIterator : IEnumerable<GridPosition>
{
    private readonly World _world;
    private readonly GridPosition _position;
    private readonly GridPosition _size;
    private readonly int _radius;
    private readonly bool _excludeFootprint;

    public GridCircleIterator(World world, GridPosition position, GridPosition size, int radius, bool excludeFootprint)
    {
        _world = world;
        _position = position;
        _size = new GridPosition(Mathf.Max(1, size.X), Mathf.Max(1, size.Y));
        _radius = Mathf.Max(0, radius);
        _excludeFootprint = excludeFootprint;
    }

    /// <summary>
    /// Squared distance from a cell to the nearest footprint cell; 0 inside the footprint.
    /// </summary>
    public int SqrDistanceToFootprint(GridPosition cell)
    {
        var dx = Mathf.Max(0, Mathf.Max(_position.X - cell.X, cell.X - (_position.X + _size.X - 1)));
        var dy = Mathf.Max(0, Mathf.Max(_position.Y - cell.Y, cell.Y - (_position.Y + _size.Y - 1)));
        return dx * dx + dy * dy;
    }

    public IEnumerator<GridPosition> GetEnumerator()
    {
        var bounds = new GridRectIterator(_world, new GridPosition(_position.X - _radius, _position.Y - _radius),
            new GridPosition(_size.X + _radius * 2, _size.Y + _radius * 2));
        var sqrRadius = _radius * _radius;
        foreach (var cell in bounds)
        {
            var sqrDistance = SqrDistanceToFootprint(cell);
            if (sqrDistance > sqrRadius || (_excludeFootprint && sqrDistance == 0))
            {
                continue;
            }

            yield return cell;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

/// <summary>
/// The distinct occupants on a set of cells, optionally of one type. Occupants being deleted are
/// skipped. Ids are looked up per step, so occupants created during the walk do not invalidate it.
/// </summary>
public unsafe class OccupantRectIterator : IEnumerable<FieldOccupant>
{
    private readonly World _world;
    private readonly IEnumerable<GridPosition> _cells;
    private readonly OccupantType? _type;
    private readonly bool _checkConstructionSites;

    public OccupantRectIterator(World world, IEnumerable<GridPosition> cells, OccupantType? type, bool checkConstructionSites)
    {
        _world = world;
        _cells = cells;
        _type = type;
        _checkConstructionSites = checkConstructionSites;
    }

    public IEnumerator<FieldOccupant> GetEnumerator()
    {
        var visited = new HashSet<FieldOccupantID>();
        foreach (var cell in _cells)
        {
            ReadIds(cell, out var occupantId, out var constructionSiteId);
            if (TryGet(occupantId, visited, out var occupant))
            {
                yield return occupant;
            }

            if (_checkConstructionSites && TryGet(constructionSiteId, visited, out var site))
            {
                yield return site;
            }
        }
    }

    private void ReadIds(GridPosition cell, out FieldOccupantID occupantId, out FieldOccupantID constructionSiteId)
    {
        var field = _world.Field(cell);
        occupantId = field->OccupantID;
        constructionSiteId = field->ConstructionSiteID;
    }

    private bool TryGet(FieldOccupantID id, HashSet<FieldOccupantID> visited, out FieldOccupant occupant)
    {
        occupant = default;
        if (id == FieldOccupantID.None || !visited.Add(id))
        {
            return false;
        }

        if (!_world.FieldOccupants.TryGet(id, out occupant) || occupant.State == FieldOccupantState.Delete)
        {
            return false;
        }

        return _type == null || occupant.Type == _type.Value;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
