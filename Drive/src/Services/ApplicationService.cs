using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using System.Xml.Linq;
using Windows.ApplicationModel.Store;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Factories;
using Drive.Model.Interfaces;
using Drive.Services.Debug;
using Drive.Services.Interfaces;
using Drive.Utils;
using HERE.Account;
using HERE.Account.Exceptions;
using HERE.Account.Phone;
using HERE.Analytics;
using HERE.Common;
using Microsoft.Phone.Maps;
using Microsoft.Phone.Shell;
using Nokia.CALTATO;
using Context = Drive.ApplicationContext;

namespace Drive.Services
{
    /// <summary>
    /// Static entry points for the app lifecycle. Initialize must run before any other member,
    /// because NmaaRuntime and appSettings are only assigned there.
    /// </summary>
    public class ApplicationService
    {
        // Application settings, read during initialization.
        private static IAppSettingsService appSettings;
        // Analytics service started during initialization.
        private static Drive.Services.Interfaces.IAnalyticsService analyticsService;

        // Get access to nmaa runtime object.
        public static IRuntime NmaaRuntime { get; private set; }

        /// <summary>
        /// Looks up a resource key first and then resolves that key through the localized string
        /// table, so each app variant can pick its own name key.
        /// </summary>
        public static string ProductName
        {
            get
            {
                var productNameKey = AppResources.Get<string>("AppNameI18nKey");
                return StringResources.ResourceManager.GetString(productNameKey);
            }
        }

        public static string ProductNameCapital
        {
            get
            {
                var productNameUpperCaseKey = AppResources.Get<string>("AppNameCapitalI18nKey");
                return StringResources.ResourceManager.GetString(productNameUpperCaseKey);
            }
        }

        /// <summary>
        /// Null-guarded so it returns false before Initialize has created the runtime or when the
        /// runtime has no configuration.
        /// </summary>
        public static bool IsChinaVariant
        {
            get
            {
                return NmaaRuntime != null &&
                       NmaaRuntime.Configuration != null &&
                       NmaaRuntime.Configuration.IsChinaVariant;
            }
        }

        /// <summary>
        /// Unlike IsChinaVariant this has no null guard, so calling it before Initialize throws.
        /// </summary>
        public static bool IsDetailedChinaMap
        {
            get
            {
                return NmaaRuntime.IsDetailedChinaMap;
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it. Startup continues in the background after the
        /// first await, and exceptions that escape the final try block are not observed by the
        /// caller. Each step after the state is set to Initializing is gated on HasStartupErrors,
        /// so once anything moves the state away from Initializing, the later service setup is
        /// skipped.
        /// </summary>
        public static async void Initialize()
        {
            // Create new application context.
            Context.Services = new ServiceFactory();
            Context.Nmaa = new NmaaFactory();
            IApplicationModel applicationModel = Model.ApplicationModel.Instance;

            // Mark the startup as in progress.
            applicationModel.AppInitializationState = AppInitializationState.Initializing;

            // Initialize Maps Settings
            MapsSettings.ApplicationContext.ApplicationId = AppResources.Get<string>("MapsSettings.ApplicationId");
            MapsSettings.ApplicationContext.AuthenticationToken = AppResources.Get<string>("MapsSettings.AuthToken");
            // Disabling idle detection keeps the app running under the lock screen during
            // navigation.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            // Initialize Settings.
            appSettings = Context.Services.AppSettings;

            // Initialize NMAA with application context.
            NmaaRuntime = Context.Nmaa.CreateRuntime();

            // Initial sync of app settings and NMAA.
            NmaaRuntime.Connection.put_Online(appSettings.Online);
            // The runtime is synced once above and then on every change, so the handler must stay
            // subscribed for the app's lifetime.
            appSettings.OnlineChanged += OnAppSettingsOnlineChanged;

            if (!HasStartupErrors(applicationModel))
            {
                ApplicationService.SetupVoiceCatalog();
            }

            // Credentials are keyed by the store app id, so each published variant gets its own
            // client id.
            Credentials credentials =
                HoaCredentialConfiguration.GetCredentialsById(CurrentApp.AppId.ToString());

            string hoaClientSecret = AppResources.Get<string>("HOAClientSecret");

            var accountConfiguration = new AccountConfiguration
            {
                ApplicationDisplayName = ProductName,
                ClientId = credentials.HOAClientId,
                ClientSecret = hoaClientSecret,
                IsChinaVariant = IsChinaVariant,
                IsDarkThemeForced = true,
                Environment = AppEnvironment.Type,
                FacebookId = credentials.FacebookCredential
            };

            // Passing the current SynchronizationContext lets account callbacks return to the UI
            // thread. This must be called from the UI thread for that to hold.
            await AccountManager.Initialize(accountConfiguration, new AccountServiceFactory(), SynchronizationContext.Current);
            // Subscribed only after AccountManager.Initialize has completed, because
            // AccountService is used here.
            AccountManager.AccountService.AccountChanged += ApplicationService.OnAccountChanged;

            AccountManager.TextService.NoticesAndSafetyProbeSettingsTitle = StringResources.wp7_drive_location_setting_item;
            AccountManager.TextService.NoticesAndSafetyProbeSettingsEnabledDescription = StringResources.wp_drive_settins_location_descripton1;
            AccountManager.TextService.NoticesAndSafetyProbeSettingsDisabledDescription = StringResources.wp_drive_settins_location_descripton2;

            // We're not passing the analytics setting value to the account manager and if
            // analytics have been disabled in the China app it will stay disabled,
            // otherwise the app would receive the value opt-in
            AccountManager.FtuService.IsAnalyticsSettingShownInNotices = !IsChinaVariant;

            // The probe setting is shown in notices for every variant, while the analytics setting
            // is hidden for the China variant.
            AccountManager.FtuService.IsProbeSettingShownInNotices = true;

            // Start the analytics now as we have already read the appSettings and are using
            // the appSetting for the start.
            if (!HasStartupErrors(applicationModel))
            {
                ApplicationService.analyticsService = Context.Services.Analytics;
                ApplicationService.analyticsService.Start();
            }

            // Initialize writing of NMAA debug output.
            if (DebugConfig.NMAALoggingEnabled)
            {
                // The instance registers itself with the engine in its constructor, so no
                // reference is kept.
                new DebugContentHandler();
            }

            if (!HasStartupErrors(applicationModel))
            {
                Context.Services.CountryCode.DetermineCountryCode();
            }

            // Initialize Guidance.
            if (!HasStartupErrors(applicationModel))
            {
                Context.Services.Guidance.DestinationReached += OnDestinationReached;
            }

            // Initialize MapSensors
            if (!HasStartupErrors(applicationModel))
            {
                Context.Services.MapSensors.Start();
            }

            // Clears the pending voice workaround when no voices are installed and no update is
            // running.
            if (!HasStartupErrors(applicationModel) &&
                Context.Services.GuidanceSettings.NeedsWorkaroundVoiceUpdate &&
                (!Context.Services.Voice.HasInstalledVoices && !Context.Services.GuidanceSettings.WorkaroundVoiceUpdateInProgress))
            {
                Context.Services.GuidanceSettings.NeedsWorkaroundVoiceUpdate = false;
            }

            if (!HasStartupErrors(applicationModel) &&
                FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.MemoryLogging))
            {
                MemoryLoggingService.StartMemoryLogging();
            }

            // The state becomes Initialized only if no step moved it away from Initializing.
            // Otherwise the error state set elsewhere is kept.
            if (!HasStartupErrors(applicationModel))
            {
                // Up to now the startup has executed without errors.
                applicationModel.AppInitializationState = AppInitializationState.Initialized;
            }

            // Runs regardless of startup errors, unlike the steps above.
            Context.Services.GpsSimulation.Initialize();

            try
            {
                if (appSettings.Online)
                {
                    await Context.Services.HereAccount.SilentSignInAsync(CancellationToken.None);
                    // Route sync is deferred 120 * 1000 ms, which is two minutes after a
                    // successful silent sign-in, and only when online.
                    Deferred.Execute(MyRouteStorageService.AutomaticSync, 120 * 1000);
                }
            }
            catch (TermsAcceptanceRequiredException)
            {
                // If silent sign in fails say it was approved here or on the web, there is no
                // user to interact with to open a dialog right now, we will ask the user when
                // he tries to do something that requires the terms acceptance
            }
            catch (RefreshTokenExpiredException e)
            {
                // Failures while prompting for an expired token are swallowed so that startup
                // still reaches the navigation hook below.
                try
                {
                    AccountManager.HandleStartupSilentSignInRefreshTokenExpired(e, NavigationHelper.NavigationService);
                }
                catch (Exception)
                {
                }
            }
            catch (NotSignedInException)
            {
                // If silent sign in fails because the user is not logged in there is nothing
                // we need to clean up, however if we get refresh token expired ask the user
                // whether to login again eventually
            }
            catch (NetworkException)
            {
                // There is no network right now
                // just ignore and continue offline
            }
            catch (EmbargoedCountryException)
            {
                // If the phone is embargoed, account manager has already displayed a message
                // don't crash the app here
            }
            catch (Exception)
            {
                // Ignore unexpected errors.
            }

            // Cast with as: if Application.Current is not App, app is null and the next line
            // throws.
            var app = Application.Current as App;
            app.NavigatingFromApplication += OnNavigatingFromApplication;
        }

        /// <summary>
        /// A null account means signed out, and nothing changes then. On sign-in, auto sync is
        /// restored once if it was flagged to be re-enabled.
        /// </summary>
        private static void OnAccountChanged(object sender, IAccount account)
        {
            if (account != null)
            {
                IAppSettingsService settings = Context.Services.AppSettings;
                if (settings.ReenableAutoSync)
                {
                    settings.IsAutoSyncEnabled = true;
                    settings.ReenableAutoSync = false;
                }
            }
        }

        /// <summary>
        /// Supplies the account library with the app's analytics service and a single sync service
        /// instance per factory.
        /// </summary>
        private class AccountServiceFactory : HERE.Account.IServiceFactory
        {
            private readonly IScbeService _scbe = new ScbeSyncService();

            public HERE.Analytics.IAnalyticsService Analytics { get { return Context.Services.Analytics; } }

            public IScbeService Scbe { get { return _scbe; } }
        }

        /// <summary>
        /// The engine runtime is exited last, after the services that may still use it have been
        /// stopped.
        /// </summary>
        public static void Shutdown()
        {
            LiveTileHelper.UpdateLiveTile(false);
            BackgroundAgentHelper.SetupBackgroundAgent();
            Context.Services.MyRouteStorage.CancelSynchronizeAsync();
            Context.Services.Positioning.Stop();
            Context.Services.Analytics.Stop();

            // Close connection to NMAA.
            NmaaRuntime.Exit();
        }

        /// <summary>
        /// Writes the model, positioning and guidance state into the phone state dictionary so that
        /// Resume can restore them after tombstoning.
        /// </summary>
        public static void Suspend()
        {
            System.Diagnostics.Debug.Assert(PhoneApplicationService.Current.State != null, "Suspend: PhoneApplicationService.Current state is null");

            BackgroundAgentHelper.SetupBackgroundAgent();

            // Suspend data for current generation.
            IDictionary<string, object> phoneState = PhoneApplicationService.Current.State;

            Model.ApplicationModel.Instance.SaveStateTo(phoneState);
            Context.Services.Positioning.Suspend(phoneState);
            Context.Services.Guidance.Suspend(phoneState);
        }

        /// <summary>
        /// Periodic tile updates started here are stopped again in Resume.
        /// </summary>
        public static void RunningInBackground()
        {
            // Update Live Tile while the app is in the background.
            LiveTileHelper.UpdateLiveTile(true);
            LiveTileHelper.StartPeriodicTileUpdate();
            BackgroundAgentHelper.SetupBackgroundAgent();
        }

        /// <summary>
        /// After tombstoning, state is reloaded from the dictionary. On a fast resume the objects
        /// are still in memory, so only the sensors are restarted.
        /// </summary>
        public static async Task Resume(bool comingFromTombstoning)
        {
            // Resume data for current generation.
            IDictionary<string, object> phoneState = PhoneApplicationService.Current.State;

            if (comingFromTombstoning)
            {
                // Returning from tombstoning, restore latest state.
                Model.ApplicationModel.Instance.LoadStateFrom(phoneState);
                Context.Services.Guidance.Resume(phoneState);
            }
            else
            {
                // Just restart the sensors
                Context.Services.MapSensors.Start();
            }
            // Runs in both cases, and the flag tells positioning whether to restore from state.
            Context.Services.Positioning.Resume(phoneState, comingFromTombstoning);

            // Stop the iterative Live Tile update
            LiveTileHelper.StopPeriodicTileUpdate();

            // Force dark theme whenever going into foreground.
            FwUtils.AddDarkTheme();

            await Context.Services.HereAccount.ResumeAsync();
        }

        /// <summary>
        /// Reads the Version attribute of the App element from the app manifest. Any missing
        /// element or attribute throws a NullReferenceException.
        /// </summary>
        public static string GetCurrentVersionNumber()
        {
            string appManifestUri = "WMAppManifest.xml";
            XDocument appManifest = XDocument.Load(appManifestUri);
            string version = appManifest.Root.Element("App").Attribute("Version").Value;
            return version;
        }

        public static void DisableCBE()
        {
            // Only stop positioning, guidance keeps running.     
            Context.Services.Positioning.Stop();
        }

        public static void ResetGuidanceToStartupState()
        {
            Context.Services.Guidance.Stop();
            Model.ApplicationModel.Instance.CurrentDriveMode = Model.ApplicationModel.DriveMode.None;
        }

        // Necessary if the user starts the app before updating the voices and doesn't update during this usage session: this will give him voices.
        private static void SetupVoiceCatalog()
        {
            // Until the first voice download has finished, a backup catalog is copied and the
            // voice list refresh is queued with no delay.
            if (!appSettings.FTUVoiceDownloadDone)
            {
                VoiceHelper.CopyVoiceBackupCatalog();

                IVoiceService voiceService = Context.Services.Voice;
                Deferred.Execute(voiceService.UpdateVoiceList, 0);
            }
        }

        /// <summary>
        /// Any state other than Initializing counts as an error, including Initialized. Calling
        /// this after startup therefore returns true.
        /// </summary>
        private static bool HasStartupErrors(IApplicationModel applicationModel)
        {
            return applicationModel.AppInitializationState !=
                   AppInitializationState.Initializing;
        }

        /// <summary>
        /// On arrival, guidance is switched to assistance mode. In the background with GPS power
        /// saving on, positioning is stopped as well.
        /// </summary>
        private static void OnDestinationReached(object sender, EventArgs e)
        {
            Context.Services.Guidance.Stop();
            Model.ApplicationModel.Instance.CurrentDriveMode = Model.ApplicationModel.DriveMode.Assistance;
            Context.Services.Guidance.StartAssistance();
            IAppSettingsService settings = Context.Services.AppSettings;
            if (settings.RunningInBackground && settings.GPSPowerSavingEnabled)
            {
                DisableCBE();
            }
        }

        private static void OnAppSettingsOnlineChanged(object sender, EventArgs e)
        {
            NmaaRuntime.Connection.put_Online(appSettings.Online);
        }

        private static void OnNavigatingFromApplication(object sender,
            NavigatingCancelEventArgs e)
        {
            LiveTileHelper.UpdateLiveTile(false);
        }
    }
}
