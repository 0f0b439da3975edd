using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cell on the world grid. X runs along the world x axis, Y along the world z axis.
/// </summary>
[Serializable]
public struct GridPosition : IEquatable<GridPosition>
{
    public int X;
    public int Y;

    public GridPosition(int x, int y)
    {
        X = x;
        Y = y;
    }

    public GridPosition(Vector2 position)
    {
        X = Mathf.RoundToInt(position.x);
        Y = Mathf.RoundToInt(position.y);
    }

    public Vector3 ToWorldPosition => new Vector3(X, 0f, Y);
    public Vector2 ToVector2 => new Vector2(X, Y);
    public int SqrDistance => X * X + Y * Y;

    public static GridPosition operator +(GridPosition a, GridPosition b) => new GridPosition(a.X + b.X, a.Y + b.Y);
    public static GridPosition operator -(GridPosition a, GridPosition b) => new GridPosition(a.X - b.X, a.Y - b.Y);
    public static GridPosition operator +(GridPosition a, int b) => new GridPosition(a.X + b, a.Y + b);
    public static GridPosition operator -(GridPosition a, int b) => new GridPosition(a.X - b, a.Y - b);
    public static bool operator ==(GridPosition a, GridPosition b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(GridPosition a, GridPosition b) => !(a == b);

    public bool Equals(GridPosition other) => this == other;
    public override bool Equals(object obj) => obj is GridPosition other && this == other;
    public override int GetHashCode() => (X * 397) ^ Y;
    public override string ToString() => $"({X}, {Y})";

    /// <summary>
    /// Orders two corners of a drag selection: returns the lower corner and the size (both
    /// inclusive), e.g. (5,2) and (3,4) give start (3,2) and size (3,3).
    /// </summary>
    public static (GridPosition start, GridPosition end) CreateStartAndSizeFromStartAndEnd(GridPosition a, GridPosition b)
    {
        var start = new GridPosition(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        var size = new GridPosition(Math.Abs(a.X - b.X) + 1, Math.Abs(a.Y - b.Y) + 1);
        return (start, size);
    }

    public static GridRect CalculateRect(GridPosition a, GridPosition b)
    {
        var (start, size) = CreateStartAndSizeFromStartAndEnd(a, b);
        return new GridRect(start, size);
    }

    /// <summary>
    /// An L-shaped road from start to end: first along the longer axis, then along the other, every
    /// cell inside the grid once.
    /// </summary>
    public static GridPosition[] CalculateRoadPositions(World world, GridPosition start, GridPosition end)
    {
        var positions = new List<GridPosition>();
        var corner = Math.Abs(end.X - start.X) >= Math.Abs(end.Y - start.Y) ? new GridPosition(end.X, start.Y) : new GridPosition(start.X, end.Y);
        AddLine(world, positions, start, corner);
        AddLine(world, positions, corner, end);
        return positions.ToArray();
    }

    private static void AddLine(World world, List<GridPosition> positions, GridPosition from, GridPosition to)
    {
        int dx = Math.Sign(to.X - from.X), dy = Math.Sign(to.Y - from.Y);
        var p = from;
        while (true)
        {
            if (world.InBounds(p) && !positions.Contains(p))
                positions.Add(p);
            if (p == to)
                break;
            p = new GridPosition(p.X + dx, p.Y + dy);
        }
    }
}
