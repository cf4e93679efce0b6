/*
 * Manages a feedback survey menu entry: it decides whether the app bar's feedback item may stay,
 * and when chosen it opens the survey page through the analytics service. The constructor reads
 * project and source ids from application resources. SetConfiguration copies the production pair
 * into the shared projectId, sourceId and environment fields, which CanAddFeedback and
 * ShowNPSComponent then use. ShowNPSComponent sets the configuration itself if no earlier call has
 * done so.
 */
using System;
using System.Reflection;
using HERE.Analytics.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CydeNo.i18n;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using System.Windows.Navigation;
using System.Windows;
using System.Device.Location;
using CydeNo.OneWorld;

namespace CydeNo.UIComponents.Helper
{
    public class FeedbackHelper
    {
        private readonly string appName = LocalizedResourceStrings.APP_NAME;
        /// <summary>
        /// The executing assembly's version string; it is passed with the project id to
        /// GetTimeSinceLastSuccessfulSubmit and sent as Release in the survey config.
        /// </summary>
        private readonly string release = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version.ToString();
        private const string AdsClientIdKey = "AdsClientId";
        private const int QA = 0;
        private const int PROD = 1;
        private const int IT = 2;
        private readonly string envQAProjId;
        private readonly string envQASourceId;
        private readonly string envProdProjId;
        private readonly string envProdSourceId;
        private readonly string envITProjId;
        private readonly string envITProjSourceId;
        private string projectId;
        private string sourceId;
        private FeedbackConfig.FeedbackEnvironment environment;
        private IApplicationBar appBar;
        private BindableApplicationBarMenuItem feedbackItem;

		public FeedbackHelper() {
            // Each id comes from the application resource with the given key, converted with
            // ToString.
            envITProjId = Application.Current.Resources["NPSEnvITProjId"].ToString();
            envITProjSourceId = Application.Current.Resources["NPSEnvITSourceId"].ToString();
            envQAProjId = Application.Current.Resources["NPSEnvQAProjId"].ToString();
            envQASourceId = Application.Current.Resources["NPSEnvQASourceId"].ToString();
            envProdProjId = Application.Current.Resources["NPSEnvProdProjId"].ToString();
            envProdSourceId = Application.Current.Resources["NPSEnvProdSourceId"].ToString();
        }

        public void ShowNPSComponent(NavigationService navigation)
        {
            // projectId should never be null because an environment must be set before the user can access the feedback menu.
            // This is only a precaution.
            if (projectId == null)
            {
                SetConfiguration(SettingsService.Current.ApplicationSettings.NPSBackendType);
            }
            var config = new FeedbackConfig(projectId)
                {
                    SourceId = sourceId,
                    Release = release,
                    ApplicationName = appName ?? String.Empty,
                    Style = FeedbackConfig.UIStyle.Default,
                    SupportedOrientations = SupportedPageOrientation.Portrait,
                    Environment = environment,
                    EmailOptIn = true
                };
            // The ads user id is sent as the first generic name/value pair under the key
            // AdsClientId.
            config.GenericName1 = AdsClientIdKey;
            config.GenericValue1 = SettingsService.Current.ApplicationSettings.AdsUserId;
            AnalyticsService.Current.LaunchFeedbackPage(navigation, config);
        }

        public void SetFeedbackMenuItemVisibility(IApplicationBar bar, BindableApplicationBarMenuItem feedbackMenuItem)
        {
            // Stored so that RemoveFeedbackFromAppBar can act on them afterwards.
            appBar = bar;
            feedbackItem = feedbackMenuItem;
            if (!CanAddFeedback())
            {
                RemoveFeedbackFromAppBar();
            }
        }

        private bool CanAddFeedback()
        {
            // The China variant never offers feedback.
            if (ChinaConfiguration.IsChinaVariant)
            {
                return false;
            }
            SetConfiguration(SettingsService.Current.ApplicationSettings.NPSBackendType);
            // Null means no successful submit was recorded, which allows feedback; otherwise a
            // full day must have passed. For example, 20 hours is 0.83 days, so the item is
            // removed, while 30 hours is 1.25 days, so it stays.
            var span = FeedbackConfig.GetTimeSinceLastSuccessfulSubmit(projectId, release);
            if (span != null)
            {
                return ((TimeSpan) span).TotalDays >= 1;
            }
            return true;
        }

        private void RemoveFeedbackFromAppBar()
        {
            // If either reference is null, nothing is removed.
            if (feedbackItem != null && appBar != null)
            {
                appBar.MenuItems.Remove(feedbackItem);
            }
        }

        private void SetConfiguration(int config)
        {
            // Each call selects production settings: the prod project id, and the source id
            // escaped for use in a URI.
            environment = FeedbackConfig.FeedbackEnvironment.PROD;
            projectId = envProdProjId;
            sourceId = Uri.EscapeUriString(envProdSourceId);
        }
    }
}
