namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when the social sign-in gives no email address.
    /// </summary>
    public class FacebookNoEmailException : AccountException
    {
    }
}
