namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when the account is locked after too many failed sign-ins.
    /// </summary>
    public class AccountLockedException : AccountException
    {
    }
}
