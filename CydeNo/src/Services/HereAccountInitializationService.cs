/*
 * Prepares the account system when the application starts. StartService looks up client and
 * Facebook credentials by the store app ID and builds an AccountConfiguration from them, using a
 * client secret taken from application resources. It then initializes AccountManager with a
 * factory that supplies the analytics service and the Scbe service, and afterwards sets two notice
 * flags on its FtuService. In the China variant, both the client ID and the client secret become a
 * fixed string. Unknown app IDs fall back to the beta credentials.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using HERE.Analytics;
using HERE.Account;
using HERE.Account.Phone;
using HERE.Common;
using Windows.ApplicationModel.Store;
using System.Collections.Generic;
using CydeNo.OneWorld;

namespace CydeNo.Services
{
    public class HereAccountInitializationService : IApplicationService
    {
        /// <summary>
        /// Built once in the constructor and handed to AccountManager.Initialize on every start.
        /// </summary>
        private readonly IServiceFactory _serviceFactory;

        public HereAccountInitializationService(Analytics.AnalyticsService analyticsService)
        {
            _serviceFactory = new AccountServiceFactory(analyticsService);
        }

        /// <summary>
        /// Called by runtime when application is started.
        /// </summary>
        /// <param name="context">The application service context.</param>
        public async void StartService(ApplicationServiceContext context)
        {
            EnvironmentType env = EnvironmentType.Production;
            bool isChina = ChinaConfiguration.IsChinaVariant;
            Credentials credentials;
            // The app ID is turned into its string form for the lookup. An ID missing from the
            // table yields the beta credentials.
            credentials = HoaCredentialConfiguration.GetCredentialsById(CurrentApp.AppId.ToString());

            // FacebookId is taken from the credentials even in the China variant. Only ClientId
            // and ClientSecret are overridden there.
            var config = new AccountConfiguration
                             {
                                 ApplicationDisplayName = i18n.AppResources.APP_NAME,
                                 ClientId = isChina ? "UnavailableInChina" : credentials.HOAClientId,
                                 ClientSecret = isChina ? "UnavailableInChina" : (string)Application.Current.Resources["HOAClientSecret"],
                                 IsChinaVariant = ChinaConfiguration.IsChinaVariant,
                                 FacebookId = credentials.FacebookCredential,
                                 Environment = env
                             };

            // Passes the synchronization context of the thread that called StartService.
            await AccountManager.Initialize(config, _serviceFactory, System.Threading.SynchronizationContext.Current);
            // Must come after Initialize, because FtuService is read from AccountManager.
            // Analytics is shown in notices everywhere except the China variant.
            AccountManager.FtuService.IsAnalyticsSettingShownInNotices = !ChinaConfiguration.IsChinaVariant;
            AccountManager.FtuService.IsProbeSettingShownInNotices = false;
        }

        /// <summary>
        /// Called by runtime when application is stopped.
        /// </summary>
        public void StopService()
        {
        }

        /// <summary>
        /// Adapts the account library's factory interface. Analytics is fixed at construction,
        /// while Scbe is fetched anew on every read.
        /// </summary>
        private class AccountServiceFactory : IServiceFactory
        {
            public AccountServiceFactory(IAnalyticsService analyticsService)
            {
                this.Analytics = analyticsService;
            }

            public IAnalyticsService Analytics
            {
                get;
                private set;
            }

            public IScbeService Scbe
            {
                get { return ScbeService.Current; }
            }

        }
    }

    internal static class HoaCredentialConfiguration
    {
        /// <summary>
        /// The table is rebuilt on each call. Lookup is by exact key, and a null appId makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        internal static Credentials GetCredentialsById(string appId)
        {
            Credentials defaultCredentials = new Credentials
            {
                HOAClientId = "HOA_CLIENT_ID_BETA",
                FacebookCredential = "FACEBOOK_APP_ID_BETA"
            };

            var credentials = new Dictionary<string, Credentials>{
                { "STORE_APP_ID_PRODUCTION", new Credentials
                {
                    HOAClientId = "HOA_CLIENT_ID_PRODUCTION",
                    FacebookCredential = "FACEBOOK_APP_ID_PRODUCTION"
                }
                },
                { "STORE_APP_ID_OEM", new Credentials
                {
                    HOAClientId = "HOA_CLIENT_ID_OEM",
                    FacebookCredential = "FACEBOOK_APP_ID_OEM"
                }
                },
                { "STORE_APP_ID_BETA", defaultCredentials}
               };
            if (!credentials.ContainsKey(appId))
            {
                return defaultCredentials;
            }
            return credentials[appId];
        }

    }

    internal class Credentials
    {
        public string HOAClientId { get; set; }
        public string FacebookCredential { get; set; }
    }
}
