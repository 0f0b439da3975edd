using UnityEngine;

namespace Utilities
{
    public static class MathUtil
    {
        public static int Min(int a, int b, int c)
        {
            return Mathf.Min(a, Mathf.Min(b, c));
        }

        /// <summary>
        /// Clamps each component on its own, e.g. (5, -1, 2) between zero and (3, 3, 3) gives (3, 0, 2).
        /// </summary>
        public static Vector3 Clamp(Vector3 value, Vector3 min, Vector3 max)
        {
            return new Vector3(Mathf.Clamp(value.x, min.x, max.x),
                               Mathf.Clamp(value.y, min.y, max.y),
                               Mathf.Clamp(value.z, min.z, max.z));
        }
    }
}
