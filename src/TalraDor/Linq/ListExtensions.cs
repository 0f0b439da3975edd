using System;
using System.Collections.Generic;

namespace TalraDor.Linq
{
    /// <summary>
    /// The LINQ calls that settings files make on lists, forwarded to System.Linq.
    /// </summary>
    public static class ListExtensions
    {
        public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.Any(source, predicate);
        }

        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.FirstOrDefault(source, predicate);
        }
    }
}
