namespace HERE.Account
{
    using System;
    using HERE.Common;

    // Account Configuration requested from AccountService
    public class AccountConfiguration
    {
        /// <summary>
        /// Defaults: three retries starting at 3 s and doubling, for example 3 s, 6 s, 12 s; a 20 s
        /// request timeout; refresh starts one minute before token expiry.
        /// </summary>
        public AccountConfiguration()
        {
            AutomaticAccessTokenRefresh = true;
            TimedAccessTokenRefresh = true;

            RetryCount = 3;
            RetryDelay = TimeSpan.FromSeconds(3);
            RetryDelayGradualMultiplier = 2;
            StartTokenRefreshEarlyBy = TimeSpan.FromMinutes(1);
            PreferredPhotoWidth = 216;
            PreferredPhotoHeight = 216;
            RequestTimeout = TimeSpan.FromSeconds(20);

            IsChinaVariant = false;
            IsDarkThemeForced = false;

            // The default is Staging, so a production app has to set Environment explicitly.
            Environment = EnvironmentType.Staging;
            // The request service only logs errors when it is given an analytics service.
            LogRequestErrorsToAnalytics = true;
        }

        public string ApplicationDisplayName { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string FacebookId { get; set; }
        public EnvironmentType Environment { get; set; }
        public string UserCountryCode { get; set; }


        /// <summary>Gets or sets a value indicating whether the application is in the China variant.</summary>
        /// <value>OPTIONAL paramater.
        /// <para>True if China variant, false if not.</para>
        /// </value>
        public bool IsChinaVariant { get; set; }

        /// <summary>Gets or sets a value indicating whether the application should force the dark theme.</summary>
        /// <value>OPTIONAL paramater.
        /// <para>True if force dark theme, false if not.</para>
        /// </value>
        public bool IsDarkThemeForced { get; set; }

        /// <summary>Gets a value indicating whether the application should log request errors as analytics events.</summary>
        /// <value>True if request errors should be logged.</value>
        public bool LogRequestErrorsToAnalytics { get; set; }

        /// <summary>Gets or sets a value indicating whether the application should renew tokens automatically.</summary>
        /// <value>True if automatic access token refresh is enabled.</value>
        internal bool AutomaticAccessTokenRefresh { get; set; }

        /// <summary>Gets or sets a value indicating whether the application should renew tokens when they are about to expire.</summary>
        /// <value>True if timed access token refresh is enabled.</value>
        /// <remarks>Applies only when <see cref="AutomaticAccessTokenRefresh" /> is true.</remarks>
        internal bool TimedAccessTokenRefresh { get; set; }

        /// <summary>Gets or sets the number of retries to attempt for each request.</summary>
        internal int RetryCount { get; set; }

        /// <summary>Gets or sets the initial delay between two retries.</summary>
        internal TimeSpan RetryDelay { get; set; }

        /// <summary>Gets or sets the retry delay gradual multiplier.</summary>
        ///
        /// <remarks>Modifies retry delay by factor for each new retry attempt.</remarks>
        internal double RetryDelayGradualMultiplier { get; set; }

        /// <summary>Gets or sets the time to start access token refresh early.</summary>
        ///
        /// <remarks>This is subtracted from the token expiry time and started early to account for network hiccups.</remarks>
        internal TimeSpan StartTokenRefreshEarlyBy { get; set; }

        /// <summary>Gets or sets the request timeout.</summary>
        internal TimeSpan RequestTimeout { get; set; }

        /// <summary>Gets or sets the preferred width of the profile photo.</summary>
        internal int PreferredPhotoWidth { get; set; }

        /// <summary>Gets or sets the preferred height of the profile photo.</summary>
        internal int PreferredPhotoHeight { get; set; }
    }
}
