using System;

/// <summary>
/// A rectangle of cells from Start with Size cells along each axis.
/// </summary>
[Serializable]
public struct GridRect
{
    public GridPosition Start;
    public GridPosition Size;

    public GridRect(GridPosition start, GridPosition size)
    {
        Start = start;
        Size = size;
    }

    public bool Contains(GridPosition p) => p.X >= Start.X && p.Y >= Start.Y && p.X < Start.X + Size.X && p.Y < Start.Y + Size.Y;
}
