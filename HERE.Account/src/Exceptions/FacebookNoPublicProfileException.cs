namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when the social sign-in was not allowed to read the public profile.
    /// </summary>
    public class FacebookNoPublicProfileException : AccountException
    {
    }
}
