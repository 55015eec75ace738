using System;

namespace Solrovik
{
    public static class ArrayExtension
    {
        /// <summary>
        /// Throws on an empty array; a new generator is created per call.
        /// </summary>
        public static T GetRandomElement<T>(this T[] array)
        {
            Random rand = new Random();
            int r = rand.Next(0, array.Length);
            return array[r];
        }
    }
}
