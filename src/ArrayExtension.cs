using System;

namespace Solrovik
{
    public static class ArrayExtension
    {
        // One generator for every call: generators made in the same tick share a time seed.
        private static readonly Random _rand = new Random();

        /// <summary>
        /// Throws on an empty array.
        /// </summary>
        public static T GetRandomElement<T>(this T[] array)
        {
            int r = _rand.Next(0, array.Length);
            return array[r];
        }
    }
}
