namespace HERE.Account.Exceptions
{
    /// <summary>
    /// This exception is thrown by AccountService if the attempt to get new access token when the current one has expired using a refresh token
    /// has failed. To get more information about why refresh is failed use the Inner Exception which can be TokensUnavailableException or any other
    /// network or server exception.
    /// </summary>
    public class RefreshTokenExpiredException : AccountException
    {
        /// <summary>
        /// Constructor RefreshTokenExpiredException class.
        /// </summary>
        public RefreshTokenExpiredException()
        {
            // Every instance starts with CanRetry set to true; only code in this assembly can
            // clear it, since the setter is internal.
            CanRetry = true;
        }

        /// <summary>
        /// On iOS, this flag returns if the refresh token expired on a first silent sign-in since the app installation or 
        /// after being deleted by the user in iOS settings. We flag this as true on those scenarios in order to present a custom popup.
        /// On Android, this flag value is always false.
        /// </summary>
        public bool IsFirstSilentSignInTokenExpiration { get; set; }

        /// <summary>
        /// Internal, so apps see only the public flag below; code in this assembly can read and
        /// clear it.
        /// </summary>
        internal bool CanRetry { get; set; }
    }
}
