namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when an operation needs a signed-in account and the vault holds no tokens.
    /// </summary>
    public class NotSignedInException : AccountException
    {
    }
}
