namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when an account is created for an email that already has one.
    /// </summary>
    public class AccountAlreadyExistsException : AccountException
    {
    }
}
