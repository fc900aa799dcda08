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
    }
}
