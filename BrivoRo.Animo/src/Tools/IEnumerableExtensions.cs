using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Runs eagerly over the whole sequence; a null sequence or action throws.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> ts, Action<T> action)
        {
            foreach (T t in ts)
            {
                action(t);
            }
        }

        /// <summary>
        /// Copies the items the filter accepts (all of them without a filter) into a pooled list,
        /// which goes back to the pool when the result is disposed.
        /// </summary>
        public static PooledList<T> GetPooledCopy<T>(this IEnumerable<T> ts, Predicate<T> filter = null)
        {
            var pooled = PooledList<T>.Acquire();
            foreach (T t in ts)
            {
                if (filter == null || filter(t))
                    pooled.List.Add(t);
            }
            return pooled;
        }
    }
}
