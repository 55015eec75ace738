using System;
using System.Collections.Generic;

namespace Solrovik
{
    public static class ListExtension
    {
        // One generator for every call: generators made in the same tick share a time seed.
        private static readonly Random _rand = new Random();

        /// <summary>
        /// Throws on an empty list.
        /// </summary>
        public static T GetRandomElement<T>(this List<T> list)
        {
            int r = _rand.Next(0, list.Count);
            return list[r];
        }
    }
}
