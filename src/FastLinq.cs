using System;

/// <summary>
/// Shared state of the random LINQ-style helpers (MSLib.Linq): the random source they draw
/// from and a reusable weight buffer, so a weighted pick allocates nothing for lists up to the
/// buffer size. Game.Awake sets both; until then UnityEngine.Random is used.
/// </summary>
public static class FastLinq
{
    /// <summary>
    /// Returns an int in [min, max), like UnityEngine.Random.Range(int, int).
    /// </summary>
    public static Func<int, int, int> RandomRange = UnityEngine.Random.Range;

    private static float[] _weightBuffer = new float[0];

    public static void Init(int bufferSize, Func<int, int, int> randomRange)
    {
        _weightBuffer = new float[Math.Max(0, bufferSize)];
        if (randomRange != null)
        {
            RandomRange = randomRange;
        }
    }

    /// <summary>
    /// A buffer of at least count floats; the shared one when it is big enough. Main thread only.
    /// </summary>
    public static float[] GetWeightBuffer(int count)
    {
        return count <= _weightBuffer.Length ? _weightBuffer : new float[count];
    }
}
