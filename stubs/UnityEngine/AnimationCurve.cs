// Stand-in for Unity's UnityEngine.AnimationCurve, Keyframe, Gradient (the real engine is not available here).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// There are no preWrapMode or postWrapMode here, so Evaluate always clamps, while Unity
        /// can also loop or ping-pong outside the keys.
        /// </summary>
        public Keyframe[] keys { get; set; } = new Keyframe[0];

        // Cubic Hermite between the surrounding keys (clamped outside the keys), as Unity does for non-weighted tangents.
        public float Evaluate(float time)
        {
            var k = keys;
            if (k == null || k.Length == 0) return 0f;
            if (k.Length == 1 || time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (i < k.Length - 2 && time >= k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// These keys take any count here, whereas Unity's Gradient allows at most eight color keys
        /// and eight alpha keys.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode { get; set; }

        public Color Evaluate(float time)
        {
            var c = Sample(colorKeys, time, k => k.time, k => (Vector4)k.color, new Vector4(1, 1, 1, 1));
            var a = Sample(alphaKeys, time, k => k.time, k => new Vector4(k.alpha, 0, 0, 0), new Vector4(1, 0, 0, 0));
            return new Color(c.x, c.y, c.z, a.x);
        }

        private Vector4 Sample<T>(T[] keys, float time, Func<T, float> at, Func<T, Vector4> val, Vector4 fallback)
        {
            if (keys == null || keys.Length == 0) return fallback;
            var sorted = (T[])keys.Clone();
            Array.Sort(sorted, (p, q) => at(p).CompareTo(at(q)));
            if (time <= at(sorted[0])) return val(sorted[0]);
            for (int i = 0; i < sorted.Length - 1; i++)
            {
                float t0 = at(sorted[i]), t1 = at(sorted[i + 1]);
                if (time <= t1)
                {
                    if (mode == GradientMode.Fixed) return val(sorted[i + 1]);
                    var f = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return val(sorted[i]) + (val(sorted[i + 1]) - val(sorted[i])) * f;
                }
            }
            return val(sorted[sorted.Length - 1]);
        }
    }
}
