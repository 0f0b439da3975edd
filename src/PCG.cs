/// <summary>
/// PCG32 random numbers (64-bit state, 32-bit output, XSH RR). A state is a plain value, so the
/// same seed and stream always give the same sequence, e.g. per occupant from its seed.
/// </summary>
public static class PCG
{
    private const ulong Multiplier = 6364136223846793005UL;

    /// <summary>
    /// Selects one of the independent sequences; the value feeds the increment of the state.
    /// </summary>
    public enum Stream : ulong
    {
        OccupantID = 1,
    }

    public struct State
    {
        public ulong Value;
        public ulong Increment;
    }

    public static State CreateState(ulong seed, Stream stream)
    {
        // The increment has to be odd; seeding follows the reference pcg32_srandom.
        State state = new State { Value = 0, Increment = ((ulong)stream << 1) | 1UL };
        Next(ref state);
        state.Value += seed;
        Next(ref state);
        return state;
    }

    public static uint Next(ref State state)
    {
        ulong old = state.Value;
        state.Value = unchecked(old * Multiplier + state.Increment);
        uint xorShifted = (uint)(((old >> 18) ^ old) >> 27);
        int rotation = (int)(old >> 59);
        return (xorShifted >> rotation) | (xorShifted << ((-rotation) & 31));
    }

    /// <summary>
    /// A float in [0, 1).
    /// </summary>
    public static float Fraction(ref State state)
    {
        // 24 bits fit a float's mantissa exactly, so the result never rounds up to 1.
        return (Next(ref state) >> 8) * (1f / 16777216f);
    }

    public static bool CoinFlip(ref State state)
    {
        return (Next(ref state) & 1u) == 1u;
    }
}
