// Stand-in for UnityEngine.Assertions: the one check the game names, throwing as a failed Unity assertion does.
using System;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        /// <summary>Fails on null, and on a destroyed engine object, which Unity counts as null.</summary>
        public static void IsNotNull(object value, string message = null)
        {
            if (value == null || value is Object o && !o)
                throw new AssertionException("Value was Null", message);
        }
    }

    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage)
            : base(userMessage == null ? message : userMessage + "\n" + message)
        {
        }
    }
}
