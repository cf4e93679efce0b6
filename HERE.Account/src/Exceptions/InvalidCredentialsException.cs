using System;

namespace HERE.Account.Exceptions
{
    /// <summary>
    /// This Exception is thrown by AccountService if credentials (email + password) combination are not correct.
    /// </summary>
    public class InvalidCredentialsException : AccountException
    {
    }
}
