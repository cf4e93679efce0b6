namespace HERE.Account.Exceptions
{
    /// <summary>
    /// This exception is thrown by AccountService when, after a terms acceptance for a new account, the terms acceptance token has expired.
    /// For token expired with the account already signed-in use TermsAcceptanceRequiredException.
    /// As a result, please assume that the user was not signed in and direct him to create a new account.
    /// </summary>
    public class TermsAcceptanceTokenExpiredException : AccountException
    {
    }
}
