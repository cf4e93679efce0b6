namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when the server reports the account disabled, deleted or not found.
    /// </summary>
    public class AccountDisabledException : AccountException
    {
    }
}
