using System;

namespace CydeNo.Services.Requests
{
    /// <summary>
    /// Exception thrown when there is no network connection.
    /// </summary>
    public class NoNetworkException : Exception
    {
        /// <summary>
        /// Carries no message; the type alone tells the caller the device is offline.
        /// </summary>
        public NoNetworkException()
        {
        }
    }

    /// <summary>
    /// Exception thrown when the phone is roaming.
    /// </summary>
    public class NoRoamingException : Exception
    {
        /// <summary>
        /// Raised instead of NoNetworkException when offline while roaming.
        /// </summary>
        public NoRoamingException()
        {
        }
    }
}
