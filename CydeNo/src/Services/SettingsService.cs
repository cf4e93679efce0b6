using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Shell;
using CydeNo.OneWorld;
using HERE.Common;
using CydeNo.Utils;

namespace CydeNo.Services
{
    /// <summary>
    /// Persists the application's data locally.
    /// </summary>
    public class SettingsService: IApplicationService
    {
        /// <summary>
        /// Guards the lazy creation in Current so that concurrent first calls share one instance.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static readonly IsolatedStorageSettings AppSettings = IsolatedStorageSettings.ApplicationSettings;
        private const string AppSettingsKey = "HereMaps.Settings.AppSettings";
        private const string SdkSettingsKey = "HereMaps.Settings.SdkSettings";

        private static SettingsService current;

        #region C'tors
        private SettingsService()
        {
            // initialize EnablerSettings (basic settings)
            if (AppSettings.Contains(SdkSettingsKey))
            {
                // A stored value that is not a byte array is treated like a missing key, so the
                // defaults are used instead of failing.
                var data = AppSettings[SdkSettingsKey] as byte[];
                SdkSettings = data != null ? EnablerSettings.Create(data) : EnablerSettings.Create();
            }
            else
            {
                SdkSettings = EnablerSettings.Create();
            }

            // since 3.8 venues are disabled by default
            SdkSettings.SetAreVenuesEnabled(false, this);

            // initialize ApplicationSettings (advanced settings)
            if (AppSettings.Contains(AppSettingsKey))
            {
                var data = AppSettings[AppSettingsKey] as byte[];
                ApplicationSettings = data != null ? new ApplicationSettings(data) : new ApplicationSettings();
            }
            else
            {
                ApplicationSettings = new ApplicationSettings();
            }
        }
        #endregion C'tors

        #region Properties
        /// <summary>
        /// Gets the singleton instance of SettingsService
        /// </summary>
        public static SettingsService Current
        {
            get
            {
                lock(SyncRoot)
                {
                    // The first access builds the instance and reads both settings from storage,
                    // so later changes live only in memory until Save runs.
                    return current ?? (current = new SettingsService());
                }
            }
        }

        /// <summary>
        /// Gets the ApplicationSettings (advanced settings) from the singleton instance of SettingsService
        /// </summary>
        public ApplicationSettings ApplicationSettings { get; private set; }

        /// <summary>
        /// Gets the EnablerSettings (basic settings) from the singleton instance of SettingsService
        /// </summary>
        internal EnablerSettings SdkSettings { get; private set; }
        #endregion Properties

        #region IApplicationService
        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="context">Contextual information about the application.</param>
        public void StartService(ApplicationServiceContext context)
        {
            LoadConfigurationSettings();

            // Subscribe to unhandled exception, in case there are exceptions thrown outside of the 
            // deactivated event. In this scenario, when the application is re-activated and then 
            // terminated, it won't be able to continue since its state has not be saved.
            Application.Current.UnhandledException +=
                new System.EventHandler<ApplicationUnhandledExceptionEventArgs>(OnUnhandledException);

            // Deactivation is the last point where the state can be saved before the app may be
            // tombstoned or ended without further notice.
            PhoneApplicationService.Current.Deactivated += new System.EventHandler<DeactivatedEventArgs>(OnDeactivated);
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void StopService()
        {
            // Saves before unsubscribing, so stopping the service writes the current state even
            // without a deactivation or crash.
            Save();

            // The new delegates compare equal to the ones added in StartService because they share
            // the method and the target, so this removes those subscriptions.
            Application.Current.UnhandledException -=
                new System.EventHandler<ApplicationUnhandledExceptionEventArgs>(OnUnhandledException);

            PhoneApplicationService.Current.Deactivated -= new EventHandler<DeactivatedEventArgs>(OnDeactivated);
        }
        #endregion IApplicationService

        /// <summary>
        /// Save the application settings to persistence storage
        /// </summary>
        public void Save()
        {
            // save sdk settings to persistent storage
            var data = SdkSettings.Store();
            AppSettings[SdkSettingsKey] = data;
            
            // save application settings to persistent storage
            data = ApplicationSettings.Serialize();
            AppSettings[AppSettingsKey] = data;
            // Both keys are written first and then committed in one Save call, so storage receives
            // the SDK settings and the application settings together.
            AppSettings.Save();
        }

        private void OnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Saves the state when an exception goes unhandled, so it can be restored after the
            // app is reactivated and then ended.
            Save();
        }

        private void OnDeactivated(object sender, DeactivatedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Loads CydeNo configuration settings.
        /// </summary>
        private void LoadConfigurationSettings()
        {
            try
            {
                // The production resources are the default for any environment type that the
                // switch does not list.
                var appSettingsPath = "AppSettingsProduction";

                switch (AppEnvironment.Type)
                {
                    case EnvironmentType.Demo:
                    case EnvironmentType.Production:
                        appSettingsPath = "AppSettingsProduction";
                        break;
                    case EnvironmentType.QA:
                        appSettingsPath = "AppSettingsQA";
                        break;
                }

                // The region suffix is added after the environment prefix. For example, QA on the
                // China variant gives AppSettingsQAChina.
                var deploymentScope = ChinaConfiguration.IsChinaVariant ? "China" : "International";

                var path = Helper.Template("/CydeNo;component/{0}{1}.xaml", appSettingsPath, deploymentScope);
                // The environment-specific dictionary is merged first and AppSettings.xaml after
                // it, so any key defined in both takes its value from AppSettings.xaml.
                LoadResource(path);
                LoadResource("AppSettings.xaml");
            }
            catch (Exception e)
            {
                // Any load failure is wrapped and rethrown, which stops StartService before the
                // storage handlers are attached.
                throw new Exception("CydeNo configuration settings failed to load", e);
            }
        }

        /// <summary>
        /// Loads the given XAML resources
        /// </summary>
        /// <param name="path"> The path to XAML resources to be loaded</param>
        private void LoadResource(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path", "CacheId to XAML resources can't be null");
            }

            try
            {
                var rd = new ResourceDictionary { Source = new Uri(path, UriKind.Relative) };
                // The dictionary is added to the application-wide resources, so its keys can be
                // looked up from anywhere in the app.
                Application.Current.Resources.MergedDictionaries.Add(rd);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to load XAML resources", e);
            }
        }
    }
}
