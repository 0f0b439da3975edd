using System;

/// <summary>
/// A float range from the settings: Random picks in [Min, Max], Lerp interpolates.
/// </summary>
[Serializable]
public struct Range
{
    public float Min;
    public float Max;

    public Range(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Random() => UnityEngine.Random.Range(Min, Max);
    public float Random(System.Random random) => Min + (float) random.NextDouble() * (Max - Min);
    public float Lerp(float t) => UnityEngine.Mathf.Lerp(Min, Max, t);
}
