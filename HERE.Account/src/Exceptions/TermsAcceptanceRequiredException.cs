namespace HERE.Account.Exceptions
{
    /// <summary>
    /// This Exception is thrown by AccountService in certain sign-in cases where the user has to accept updated terms of service.
    /// This Exception holds the Urls for terms of service and privacy policy, and a token that should be consumed by the AcceptTermsAsync function
    /// of AccountService.
    /// </summary>
    public class TermsAcceptanceRequiredException : AccountException
    {
        /// <summary>
        /// Gets token that should be consumed by the AcceptTermsAsync function
        /// of AccountService
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Get terms of service Uri
        /// </summary>
        public string TermsOfServiceUri { get; set; }

        /// <summary>
        /// Gets privacy policy Uri
        /// </summary>
        public string PrivacyPolicyUri { get; set; }

        /// <summary>
        /// Gets terms of service Json Uri
        /// </summary>
        public string TermsOfServiceJsonUri { get; set; }

        /// <summary>
        /// Gets privacy policy Json Uri
        /// </summary>
        public string PrivacyPolicyJsonUri { get; set; }

        /// <summary>
        /// Gets or sets whether terms acceptance is optional
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// Gets or sets which terms changed
        /// </summary>
        public TermsType TermsType { get; set; }
    }
}
