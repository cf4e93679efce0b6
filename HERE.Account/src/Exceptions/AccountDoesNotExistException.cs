namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when no account is registered for the given email.
    /// </summary>
    public class AccountDoesNotExistException : AccountException
    {
    }
}
