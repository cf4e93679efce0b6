using HERE.Common.Exceptions;
using System;

namespace HERE.Account.Exceptions
{


    /// <summary>
    /// Thrown when the library need a new OAuth access token.
    /// </summary>
    public class AccessTokenExpiredException : AccountException
    {

        #region Constructor - AccessTokenException

        /// <summary>
        /// Derives from AccountException, so handlers that catch AccountException also catch this
        /// expiry.
        /// </summary>
        public AccessTokenExpiredException()
        { }

        public AccessTokenExpiredException(String message)
            : base(message)
        { }

        /// <summary>
        /// Passes the underlying failure on as InnerException, keeping the original cause.
        /// </summary>
        public AccessTokenExpiredException(String message, Exception innerException)
            : base(message, innerException)
        { }

        #endregion
    }


}
