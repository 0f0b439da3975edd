using System;

/// <summary>
/// An int range from the settings: Random picks in [Min, Max], both included.
/// </summary>
[Serializable]
public struct RangeInt
{
    public int Min;
    public int Max;

    public RangeInt(int min, int max)
    {
        Min = min;
        Max = max;
    }

    public int Random() => UnityEngine.Random.Range(Min, Max + 1);
    public int Random(System.Random random) => random.Next(Min, Max + 1);
    public UnityEngine.Vector2 ToVector2() => new UnityEngine.Vector2(Min, Max);
}
