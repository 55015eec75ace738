using System;
using System.Collections.Generic;

namespace Solrovik
{
    public static class ListExtension
    {
        /// <summary>
        /// Throws on an empty list; a new generator is created per call.
        /// </summary>
        public static T GetRandomElement<T>(this List<T> list)
        {
            Random rand = new Random();
            int r = rand.Next(0, list.Count);
            return list[r];
        }
    }
}
