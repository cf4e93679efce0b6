using System;

namespace EvvoLor
{
    /// <summary>
    /// This exception is thrown if a MELSANOR command fails.
    /// </summary>
    public class MelsanorResultServiceException : Exception
    {
        /// <summary>
        /// Raised when a backend command fails, as opposed to an item that is missing.
        /// </summary>
        public MelsanorResultServiceException()
            : base()
        {
        }

        public MelsanorResultServiceException(string message)
            : base(message)
        {
        }
    }
}
