/*
 * Exception type with a parameterless constructor and one taking a message.
 */
using System;

namespace belreren.M3U
{
    public class M3UException : Exception
    {
        public M3UException()
            : base()
        { }

        public M3UException(string message)
            : base(message)
        { }
    }
}
