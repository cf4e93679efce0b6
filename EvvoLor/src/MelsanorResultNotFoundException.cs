using System;

namespace EvvoLor
{
    /// <summary>
    /// This exception is thrown if a MELSANOR method wasn't able to retrieve a item.
    /// </summary>
    public class MelsanorResultNotFoundException : Exception
    {
        /// <summary>
        /// Raised when an item lookup finds nothing, as opposed to a failing call.
        /// </summary>
        public MelsanorResultNotFoundException()
            : base()
        {
        }

        public MelsanorResultNotFoundException(string message)
            : base(message)
        {
        }
    }
}
