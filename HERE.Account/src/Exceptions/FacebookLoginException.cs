using System;

namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when the social sign-in fails; the message carries the reason given.
    /// </summary>
    public class FacebookLoginException : AccountException
    {
        public FacebookLoginException(string message)
            : base(message)
        { }

        public FacebookLoginException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
