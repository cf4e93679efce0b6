using HERE.Analytics.Phone.Cache;
using HERE.Analytics.Phone.L10n.Resx;

using Microsoft.Phone.Controls;

using System;
using System.Collections.Generic;
using System.Text;

namespace HERE.Analytics.Phone
{
    /// <summary>
    /// <para>Provides a way to open the feedback page.</para>
    /// 
    /// <para>This configuration class may be used multiple times to open a pre-populated feedback page.</para>
    /// </summary>
    public class FeedbackConfig
    {
        /// <summary>
        /// The project configured with feedback. Required.
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// A different source than the project standard. Optional.
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// Determines which environment to use.
        /// </summary>
        public FeedbackEnvironment Environment { get; set; }

        /// <summary>
        /// The release version. Optional.
        /// </summary>
        public string Release { get; set; }

        /// <summary>
        /// The host application name.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// The host application name in capital letters.
        /// </summary>
        public string ApplicationNameCap { get; set; }

        /// <summary>
        /// Configure the page orientation to land/portrait or both.
        /// </summary>
        public SupportedPageOrientation SupportedOrientations { get; set; }

        /// <summary>
        /// The UI style.
        /// </summary>
        public UIStyle Style { get; set; }

        /// <summary>
        /// Whether the current user has opt-in for emails.
        /// </summary>
        public bool EmailOptIn { get; set; }

        /// <summary>
        /// Whether to display the applications name reversed for RTL languages.
        /// </summary>
        public bool ForceRTLForAppName { get; set; }

        /// <summary>
        /// Whether to force the dark theme. This parameter is used within the feedback page.
        /// </summary>
        public bool ForceDarkTheme { get; set; }

        /// <summary>
        /// A generic name to distinguish similar feedback pages. Optional.
        /// </summary>
        public string GenericName1 { get; set; }

        /// <summary>
        /// The value for <see cref="GenericName1"/>. Optional.
        /// </summary>
        public string GenericValue1 { get; set; }

        /// <summary>
        /// A second generic name to distinguish similar feedback pages. Optional.
        /// </summary>
        public string GenericName2 { get; set; }

        /// <summary>
        /// The value for <see cref="GenericName2"/>. Optional.
        /// </summary>
        public string GenericValue2 { get; set; }

        /// <summary>
        /// Opens a new feedback page with the given ProjectId and default values for all other feedback parameters.
        /// </summary>
        /// <param name="projectId">The projectId to be used.</param>
        public FeedbackConfig(string projectId)
        {
            // Blank or whitespace-only ids are rejected here because the id forms the storage
            // context and the page's projectId parameter.
            if (string.IsNullOrWhiteSpace(projectId))
            {
                throw new ArgumentException("No projectId defined.");
            }
            this.ProjectId = projectId;
        }

        /// <summary>
        /// Used only when rebuilding a config from page parameters. These defaults hold whenever
        /// the matching parameter is absent.
        /// </summary>
        private FeedbackConfig()
        {
            this.EmailOptIn = false;
            this.Style = UIStyle.Default;
            this.Environment = FeedbackEnvironment.PROD;
            this.SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
        }

        /// <summary>
        /// Pack URI of the page inside this assembly. GetQueryString output is appended after a
        /// "?".
        /// </summary>
        private const String BASE_NAVIGATION_URI = "/HERE.Analytics.Phone;component/Pages/HereFeedbackPage.xaml";
        private const String KEY_SUPPORTED_ORIENTATIONS = "supportedOrientations";
        /// <summary>
        /// Prefix for every stored survey key. See GetContext for the format.
        /// </summary>
        internal string Context { get { return GetContext(ProjectId, Release); } }

        internal String ToFeedbackNavigationUri()
        {
            return BASE_NAVIGATION_URI + "?" + GetQueryString();
        }

        /// <summary>
        /// Each optional segment ends with "&amp;", and environment always comes last without one,
        /// so the result never ends in "&amp;". With only a projectId of "p1" and the default
        /// settings it gives
        /// "projectId=p1&amp;supportedOrientations=PortraitOrLandscape&amp;emailOptIn=true&amp;environment=PROD".
        /// </summary>
        internal String GetQueryString()
        {
            StringBuilder builder = new StringBuilder();
            // Blank values are left out, not sent empty. The page then treats them as absent.
            if (!string.IsNullOrWhiteSpace(ProjectId))
            {
                builder.AppendFormat("projectId={0}&", HttpUtility.UrlEncode(ProjectId));
            }
            if (!string.IsNullOrWhiteSpace(SourceId))
            {
                builder.AppendFormat("sourceId={0}&", HttpUtility.UrlEncode(SourceId));
            }
            if (!string.IsNullOrWhiteSpace(Release))
            {
                builder.AppendFormat("release={0}&", HttpUtility.UrlEncode(Release));
            }
            if (!string.IsNullOrWhiteSpace(ApplicationName))
            {
                builder.AppendFormat("appName={0}&", HttpUtility.UrlEncode(ApplicationName));
            }
            if (!string.IsNullOrWhiteSpace(ApplicationNameCap))
            {
                builder.AppendFormat("appNameCap={0}&", HttpUtility.UrlEncode(ApplicationNameCap));
            }
            // Boolean flags are written only when set. The reader treats a missing key as false.
            if (Style == UIStyle.InCar)
            {
                builder.AppendFormat("inCarUi=true&");
            }
            if (ForceRTLForAppName)
            {
                builder.AppendFormat("forceRTLForAppName=true&");
            }
            if (ForceDarkTheme)
            {
                builder.AppendFormat("forceDarkTheme=true&");
            }
            if (!string.IsNullOrWhiteSpace(GenericName1))
            {
                builder.AppendFormat("genName1={0}&", HttpUtility.UrlEncode(GenericName1));
            }
            if (!string.IsNullOrWhiteSpace(GenericValue1))
            {
                builder.AppendFormat("genValue1={0}&", HttpUtility.UrlEncode(GenericValue1));
            }
            if (!string.IsNullOrWhiteSpace(GenericName2))
            {
                builder.AppendFormat("genName2={0}&", HttpUtility.UrlEncode(GenericName2));
            }
            if (!string.IsNullOrWhiteSpace(GenericValue2))
            {
                builder.AppendFormat("genValue2={0}&", HttpUtility.UrlEncode(GenericValue2));
            }
            // The enum is written by name, not by number.
            builder.AppendFormat("{0}={1}&", KEY_SUPPORTED_ORIENTATIONS, SupportedOrientations);
            if (EmailOptIn)
            {
                builder.AppendFormat("emailOptIn=true&");
            }
            // Written by name so that Enum.Parse in FromNavigationParameters can read it back.
            // That parse is case-sensitive, so renaming a member breaks older URIs.
            builder.AppendFormat("environment={0}", Environment);

            return builder.ToString();
        }

        /// <summary>
        /// Builds the config the feedback page uses from its query parameters. Missing keys keep
        /// the private constructor's defaults.
        /// </summary>
        internal static FeedbackConfig FromNavigationParameters(IDictionary<string, string> navigationParameters)
        {
            FeedbackConfig config = new FeedbackConfig();
            // Each parameter is read on its own. Missing ones keep the defaults.
            if (navigationParameters.ContainsKey("appName"))
            {
                config.ApplicationName = navigationParameters["appName"];
            }

            if (navigationParameters.ContainsKey("appNameCap"))
            {
                config.ApplicationNameCap = navigationParameters["appNameCap"];
            }

            bool forceRTLForAppName = false;
            // Flags match only the exact lowercase "true" that GetQueryString writes.
            // emailOptIn below is compared ignoring case.
            if(navigationParameters.ContainsKey("forceRTLForAppName") && string.Compare(navigationParameters["forceRTLForAppName"], "true") == 0)
            {
                forceRTLForAppName = true;
            }
            config.ForceRTLForAppName = forceRTLForAppName;

            if (navigationParameters.ContainsKey("forceDarkTheme") && string.Compare(navigationParameters["forceDarkTheme"], "true") == 0)
            {
                config.ForceDarkTheme = true;
            }

            if (navigationParameters.ContainsKey("projectId"))
            {
                config.ProjectId = navigationParameters["projectId"];
            }
            if (navigationParameters.ContainsKey("sourceId"))
            {
                config.SourceId = navigationParameters["sourceId"];
            }
            if (navigationParameters.ContainsKey("release"))
            {
                config.Release = navigationParameters["release"];
            }
            if (navigationParameters.ContainsKey("environment"))
            {
                // Throws ArgumentException when the value is not a FeedbackEnvironment member
                // name.
                config.Environment = (FeedbackEnvironment)Enum.Parse(typeof(FeedbackEnvironment), navigationParameters["environment"]);
            }
            else
            {
                config.Environment = FeedbackEnvironment.PROD;
            }
            if (navigationParameters.ContainsKey("inCarUi") && string.Compare(navigationParameters["inCarUi"], "true") == 0)
            {
                config.Style = UIStyle.InCar;
            }
            if (navigationParameters.ContainsKey("emailOptIn") && string.Compare(navigationParameters["emailOptIn"], "true", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                config.EmailOptIn = true;
            }

            // A generic value is taken only together with its name. A genValue without its
            // genName is ignored.
            if (navigationParameters.ContainsKey("genName1"))
            {
                config.GenericName1 = navigationParameters["genName1"];

                if (navigationParameters.ContainsKey("genValue1"))
                {
                    config.GenericValue1 = navigationParameters["genValue1"];
                }
            }

            if (navigationParameters.ContainsKey("genName2"))
            {
                config.GenericName2 = navigationParameters["genName2"];

                if (navigationParameters.ContainsKey("genValue2"))
                {
                    config.GenericValue2 = navigationParameters["genValue2"];
                }
            }

            return config;
        }

        internal static String GetNavigationUri()
        {
            return BASE_NAVIGATION_URI;
        }

        /// <summary>
        /// Returns the last timestamp a feedback|rating was submitted for the given projectId and release.
        /// </summary>
        /// <param name="projectId">The projectId</param>
        /// <param name="release">The release</param>
        /// <see cref="GetTimeSinceLastSuccessfulSubmit(string, string)"/>
        public static Nullable<DateTime> GetLastSuccessfulSubmitTime(String projectId, String release)
        {
            // Reads from the same key space the page writes to, so projectId and release must
            // match the values used when opening the page.
            var isolatedStorage = new FeedSurveyIsolatedStorage() { Context = GetContext(projectId, release) };
            if (isolatedStorage.LastSend.HasValue)
            {
                return isolatedStorage.LastSend.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the last timestamp a feedback|rating was submitted for this configuration's projectId and release.
        /// </summary>
        /// <see cref="GetTimeSinceLastSuccessfulSubmit(string, string)"/>
        public Nullable<DateTime> GetLastSuccessfulSubmitTime()
        {
            var isolatedStorage = new FeedSurveyIsolatedStorage() { Context = this.Context };
            if (isolatedStorage.LastSend.HasValue)
            {
                return isolatedStorage.LastSend.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the time since a feedback|rating was successfully submitted for the given projectId and release.
        /// </summary>
        /// <param name="projectId">The projectId</param>
        /// <param name="release">The release</param>
        /// <see cref="GetLastSuccessfulSubmitTime(string, string)"/>
        public static Nullable<TimeSpan> GetTimeSinceLastSuccessfulSubmit(String projectId, String release)
        {
            // Null when nothing was ever submitted for this projectId and release.
            Nullable<DateTime> successfulSubmitTime = GetLastSuccessfulSubmitTime(projectId, release);
            if (successfulSubmitTime.HasValue)
            {
                // DateTime.Subtract ignores Kind, so this span is right only if LastSend was
                // stored as a UTC time.
                return DateTime.UtcNow.Subtract(successfulSubmitTime.Value);
            }
            return null;
        }

        private static string GetContext(String projectId, String release)
        {
            // For example, "p1" and "2.0" give "p1:2.0". A null release gives "p1:", because
            // string concatenation treats null as empty.
            return projectId + ":" + release;
        }

        /// <summary>
        /// <para><see cref="QA"/> Uses the UAT feedback service.</para>
        /// <para><see cref="PROD"/> Uses the production feedback service.</para>
        /// </summary>
        public enum FeedbackEnvironment
        {
            /// <summary>
            /// PROD has the value 0, so a config that never sets Environment uses production. Keep
            /// it first.
            /// </summary>
            PROD,
            QA
        }

        /// <summary>
        /// <para><see cref="Default"/> Regular UI with portrait/landscape setting.</para>
        /// <para><see cref="InCar"/> In-Car UI for non-driving mode.</para>
        /// </summary>
        public enum UIStyle
        {
            /// <summary>
            /// Default has the value 0, so an unset Style means the regular UI. Keep it first.
            /// </summary>
            Default,
            InCar
        }
    }
}
