using System;

namespace HERE.Common.Crasher
{
    /// <summary>
    /// Thrown on purpose by the crashers so that crash reporting can be checked; the message names
    /// the library that threw it.
    /// </summary>
    public class CrashException : Exception
    {
        public CrashException(string message) : base(message)
        {
        }
    }
}
