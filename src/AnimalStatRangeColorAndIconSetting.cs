using System;
using UnityEngine;

/// <summary>
/// Colour, icon and warning of a creature stat per value range. Ranges are sorted by MinValue;
/// a value belongs to the last range whose MinValue it reaches. Inverted stats (stored as the
/// amount used up) are looked up as 1 minus the value.
/// </summary>
[Serializable]
public class AnimalStatRangeColorAndIconSetting
{
    [Serializable]
    public class StatRange
    {
        public float MinValue;
        public Color Color = Color.white;
        public Sprite Icon;
        public bool Critical;
        /// <summary>
        /// Seconds between blinks of the stat's ring; 0 means no blinking.
        /// </summary>
        public float BlinkInterval;
    }

    public AnimalStatSetting State;
    public StatRange[] Ranges = Array.Empty<StatRange>();

    private StatRange GetRange(float value, bool inverted)
    {
        if (Ranges == null || Ranges.Length == 0)
            return null;

        var v = inverted ? 1f - value : value;
        var result = Ranges[0];
        foreach (var range in Ranges)
        {
            if (v >= range.MinValue)
                result = range;
        }

        return result;
    }

    public Color GetColor(float value, bool inverted)
    {
        var range = GetRange(value, inverted);
        return range != null ? range.Color : Color.white;
    }

    public Sprite GetIcon(float value, bool inverted)
    {
        var range = GetRange(value, inverted);
        return range != null ? range.Icon : null;
    }

    public bool IsCritical(float value, bool inverted)
    {
        var range = GetRange(value, inverted);
        return range != null && range.Critical;
    }

    public float GetBlinkerFactor(float value, bool inverted)
    {
        var range = GetRange(value, inverted);
        return range != null ? range.BlinkInterval : 0f;
    }
}
