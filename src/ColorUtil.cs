using UnityEngine;

public static class ColorUtil
{
    /// <summary>
    /// Euclidean distance of the RGB parts (alpha is ignored): 0 for equal colours, about 1.73
    /// between black and white.
    /// </summary>
    public static float Distance(Color a, Color b)
    {
        float r = a.r - b.r;
        float g = a.g - b.g;
        float bl = a.b - b.b;
        return Mathf.Sqrt(r * r + g * g + bl * bl);
    }
}
