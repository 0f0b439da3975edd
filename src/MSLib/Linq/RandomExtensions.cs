using System;
using System.Collections.Generic;

namespace MSLib.Linq
{
    /// <summary>
    /// Random picks from arrays and lists.
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        /// A uniformly chosen element, drawn through FastLinq.RandomRange; default(T) for an
        /// empty or null list.
        /// </summary>
        public static T RandomElement<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default(T);
            }
            return list[FastLinq.RandomRange(0, list.Count)];
        }

        /// <summary>
        /// An element chosen with a chance proportional to its weight, e.g. weights 1 and 3 give
        /// the second element three times as often. Negative weights count as 0; when all are 0
        /// every element is equally likely. The same seed gives the same pick.
        /// </summary>
        public static T RandomItemProbability<T>(this IList<T> list, Func<T, float> probability, int seed)
        {
            return RandomItemProbability(list, probability, new Random(seed));
        }

        public static T RandomItemProbability<T>(this IList<T> list, Func<T, float> probability, Random random)
        {
            if (list == null || list.Count == 0)
            {
                return default(T);
            }
            int count = list.Count;
            float[] weights = FastLinq.GetWeightBuffer(count);
            float total = 0f;
            for (int i = 0; i < count; i++)
            {
                float weight = probability(list[i]);
                weights[i] = weight > 0f ? weight : 0f;
                total += weights[i];
            }
            if (total <= 0f)
            {
                return list[random.Next(count)];
            }
            double target = random.NextDouble() * total;
            for (int i = 0; i < count; i++)
            {
                target -= weights[i];
                if (target < 0)
                {
                    return list[i];
                }
            }
            // Rounding can leave a tiny rest; the last element with weight takes it.
            for (int i = count - 1; i >= 0; i--)
            {
                if (weights[i] > 0f)
                {
                    return list[i];
                }
            }
            return list[count - 1];
        }
    }
}
