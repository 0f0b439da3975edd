using System;
using UnityEngine;

/// <summary>
/// A piecewise linear curve from the settings: Keys are (time, value) points in rising time;
/// Evaluate holds the end values outside them.
/// </summary>
[Serializable]
public class InterpolationCurve
{
    public Vector2[] Keys = Array.Empty<Vector2>();

    public float Evaluate(float time)
    {
        if (Keys == null || Keys.Length == 0)
            return 0f;
        if (time <= Keys[0].x)
            return Keys[0].y;
        for (int i = 1; i < Keys.Length; i++)
        {
            if (time <= Keys[i].x)
            {
                var a = Keys[i - 1];
                var b = Keys[i];
                return Mathf.Lerp(a.y, b.y, Mathf.InverseLerp(a.x, b.x, time));
            }
        }

        return Keys[Keys.Length - 1].y;
    }
}
