using UnityEngine;

/// <summary>
/// Draws from a PCG state. AbsRange gives a value between -abs and +abs, drawn per component.
/// </summary>
public static class RandomUtil
{
    public static float AbsRange(ref PCG.State state, float abs)
    {
        return (PCG.Fraction(ref state) * 2f - 1f) * abs;
    }

    public static Vector2 AbsRange(ref PCG.State state, Vector2 abs)
    {
        float x = AbsRange(ref state, abs.x);
        float y = AbsRange(ref state, abs.y);
        return new Vector2(x, y);
    }

    public static Vector3 AbsRange(ref PCG.State state, Vector3 abs)
    {
        float x = AbsRange(ref state, abs.x);
        float y = AbsRange(ref state, abs.y);
        float z = AbsRange(ref state, abs.z);
        return new Vector3(x, y, z);
    }
}
