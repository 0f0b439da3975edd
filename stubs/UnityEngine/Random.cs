// Stand-in for Unity's UnityEngine.Random (xorshift128 like Unity's; the real engine is not available here).
namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;
        // Seeded from the clock as Unity does, or from GAME_RANDOM_SEED so a run can be repeated.
        static Random() => InitState(int.TryParse(System.Environment.GetEnvironmentVariable("GAME_RANDOM_SEED"), out int seed) ? seed : System.Environment.TickCount);

        public static void InitState(int seed)
        {
            s0 = (uint)seed; s1 = s0 * 1812433253u + 1; s2 = s1 * 1812433253u + 1; s3 = s2 * 1812433253u + 1;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // Inclusive 0..1.
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        // Uniform in the unit disc.
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = value * 2f * System.MathF.PI, r = System.MathF.Sqrt(value);
                return new Vector2(r * System.MathF.Cos(a), r * System.MathF.Sin(a));
            }
        }

        // Inclusive range for floats.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Max exclusive for ints (min when the range is empty).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
            return maxExclusive + 1 + (int)(Next() % (uint)(minInclusive - maxExclusive));
        }
    }
}
