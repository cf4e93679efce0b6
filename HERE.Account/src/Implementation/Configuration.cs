namespace HERE.Account.Implementation
{
    /// <summary>
    /// Account server hosts, request paths and the web pages the account flow links to. The
    /// production host can be set, e.g. to a local server.
    /// </summary>
    public static class Configuration
    {
        public static string HOAServerProduction { get; set; } = "https://account.example";
        public const string HOAServerStaging = "https://staging.account.example";

        public const string SignInPath = "/account/sign-in";
        public const string SignOutPath = "/account/sign-out";
        public const string CreateAccountPath = "/account/user";
        public const string UserDataPath = "/account/user/me";
        public const string AcceptTermsPath = "/account/terms/accept";
        public const string PasswordResetPath = "/account/password/reset";

        /// <summary>{0}: access token.</summary>
        public const string FacebookAccountInfoUriFormat = "https://social.example/me?fields=email&access_token={0}";
        /// <summary>{0}: access token, {1}: width, {2}: height.</summary>
        public const string FacebookProfilePictureUriFormat = "https://social.example/me/picture?redirect=false&access_token={0}&width={1}&height={2}";

        public const string ServiceTermsUri = "https://legal.vendor.example/terms/serviceterms/";
        public const string PrivacyPolicyUri = "https://legal.vendor.example/privacy/policy/";
        public const string HEREContactUri = "https://support.example/contact";
        public const string WelcomeLearMoreUri = "https://legal.vendor.example/account/learn-more/";
        public const string NoticesAndSafetyLearnMoreUri = "https://legal.vendor.example/safety/";
        public const string NoticesAndSafetyLearnMoreImprovementOnlineUri = "http://privacy.example/improvementprogram";
        public const string NoticesAndSafetyLearnMoreTrafficOnlineUri = "http://privacy.example/traffic";
        public const string EOFBlogPostUrl = "https://blog.vendor.example/end-of-life";
    }
}
