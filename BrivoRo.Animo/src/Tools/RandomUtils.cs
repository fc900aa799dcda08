/*
 * Picks random elements, picks random cardinal directions and shuffles lists, all using one shared
 * Random instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public static class RandomUtils
    {
        static readonly Random Random = new Random();
        public static Random Instance => Random;
        
        /// <summary>
        /// Returns null for a null or empty list; struct elements come back as nullable so that a
        /// missing pick can be told apart from a default value.
        /// </summary>
        public static T? Pick<T>(this IList<T> list) where T : struct
        {
            if(list == null) return null;
            if(list.Count == 0) return null;
            int i = Random.Next(list.Count);
            return list[i];
        }
        
        public static T PickRandom<T>(this IList<T> list) where T : class
        {
            if(list == null) return null;
            if(list.Count == 0) return null;
            int i = Random.Next(list.Count);
            return list[i];
        }
        
        [Pure]public static Vector2Int RandomDirection()
        {
            // Next(0, 4) yields 0 to 3, and each value maps to one of the four axis unit vectors.
            var i = Random.Next(0, 4);
            var result = default(Vector2Int);
            switch (i)
            {
                case 0: result.X = 1; break;
                case 1: result.X = -1; break;
                case 2: result.Y = 1; break;
                case 3: result.Y = -1; break;
            }
            return result;
        }
        
        public static void Shuffle<T>(this IList<T> list)
        {
            var n = list.Count;
            // Fisher–Yates: each pass swaps position n with a random index in 0..n. For 3 items,
            // index 2 swaps with one of indices 0 to 2, then index 1 swaps with 0 or 1.
            while (n > 1)
            {
                n--;
                var k = Random.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
