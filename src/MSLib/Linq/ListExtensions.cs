using System;
using System.Collections.Generic;
using System.Linq;

namespace MSLib.Linq
{
    /// <summary>
    /// LINQ calls on arrays and lists, forwarded to System.Linq (same results and exceptions).
    /// </summary>
    public static class ListExtensions
    {
        public static T First<T>(this IList<T> list)
        {
            return System.Linq.Enumerable.First(list);
        }

        public static T FirstOrDefault<T>(this IList<T> list, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.FirstOrDefault(list, predicate);
        }

        public static bool Any<T>(this IList<T> list, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.Any(list, predicate);
        }

        /// <summary>
        /// Stable sort by a comparison of two elements, e.g. (a, b) => a.Order.CompareTo(b.Order).
        /// </summary>
        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> source, Func<T, T, int> comparison)
        {
            return System.Linq.Enumerable.OrderBy(source, item => item, Comparer<T>.Create((a, b) => comparison(a, b)));
        }

        public static bool Contains<T>(this IList<T> list, T value)
        {
            return System.Linq.Enumerable.Contains(list, value);
        }
    }
}
