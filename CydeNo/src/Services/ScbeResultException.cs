using System;

namespace CydeNo.Services
{
    /// <summary>
    /// Thrown by a favourites operation that fails with a sync error.
    /// </summary>
    public class ScbeResultException : Exception
    {
        public ScbeResultException(ScbeError error)
            : base(error.ToString())
        {
            Error = error;
        }

        public ScbeError Error { get; private set; }
    }
}
