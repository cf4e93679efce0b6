using System;

namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Base of the exceptions the account service throws.
    /// </summary>
    public class AccountException : Exception
    {
        public AccountException()
        { }

        public AccountException(string message)
            : base(message)
        { }

        public AccountException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
