using HERE.Account.Phone;
using System.Windows.Navigation;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Presenters.Pages;
using Drive.Services.Interfaces;
using Microsoft.Phone.Maps;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Resources;
using System.Threading;
using Drive.Providers;
using System.Runtime.CompilerServices;
using System.Linq;
using Drive.Services;
using Windows.Devices.Geolocation;
using Drive.Utils;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using Drive.Common.Utils;
using Drive.Pages.MapOptions;
using HERE.Account;
using HERE.Account.Exceptions;
using HERE.Analytics;
using HERE.Common;
using HERE.Analytics.Phone;
using Drive.Controls.Toolkit;

namespace Drive
{
    public partial class App : Application
    {
        public event EventHandler<NavigatingCancelEventArgs> NavigatingFromApplication;

        public PhoneApplicationFrame RootFrame { get; private set; }

        private bool _wasSetToBackgroundMode = false;

        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// Runs before the page is shown. On an OS build older than 8.0.12000 it returns early, so
        /// the theme, components, services and root frame are never set up. The queued message box
        /// then ends the process.
        /// </summary>
        public App()
        {
            UnhandledException += Application_UnhandledException;

            AppEnvironment.IsTesting = false;
            AppEnvironment.Type = EnvironmentType.Release;

            // The version check runs before any service or frame is created, so nothing below it
            // has to cope with an unsupported OS.
            if (System.Environment.OSVersion.Version < new Version(8, 0, 12000, 0))
            {
                ShowIncompatibleVersionMessage();
                return;
            }

            ThemeManager.ToDarkTheme();
            InitializeComponent();

            // The migration result is read before ApplicationService.Initialize. The account and
            // sync settings it affects are only changed after the services exist.
            var migrationRequired = MyCommuteMigration.Migrate();

            var isMapsDisabled = MapsSettings.IsMapsDisabled;

            ApplicationService.Initialize();

            // After a migration the saved account is cleared and auto-sync is switched off. Its
            // old value is kept in ReenableAutoSync so it can be restored later.
            if (migrationRequired)
            {
                var appSettings = ApplicationContext.Services.AppSettings;
                appSettings.SavedAccountId = string.Empty;
                appSettings.ReenableAutoSync = appSettings.IsAutoSyncEnabled;
                appSettings.IsAutoSyncEnabled = false;
            }

            ApplicationContext.Services.MyRoute.ApplicationActivated();
            InitializePhoneApplication();

            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }
        }

        private void ShowIncompatibleVersionMessage()
        {
            // The message goes through the dispatcher because the constructor runs before any UI
            // can show a message box. Terminate is called only after the user closes it.
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(Common.Assets.i18n.StringResources.WP_Drive_SomethingWrong);
                Application.Current.Terminate();
            });
        }

        /// <summary>
        /// async void, so an exception that escapes here cannot be awaited by the caller. For that
        /// reason every sign-in failure is caught below.
        /// </summary>
        private async void Application_Activated(object sender, ActivatedEventArgs e)
        {
            ApplicationContext.Services.AppSettings.RunningInBackground = false;

            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            // IsApplicationInstancePreserved is false when the process was tombstoned. In that
            // case state has to be rebuilt from scratch rather than resumed.
            var isNewInstance = !e.IsApplicationInstancePreserved;
            await ApplicationService.Resume(isNewInstance);

            // Analytics are reactivated only when the previous deactivation did not come from
            // running-in-background mode.
            if (!_wasSetToBackgroundMode)
            {
                ApplicationContext.Services.Analytics.Activate();
            }

            // reset the flag just in case the app is closed without a call to Application_Activated 
            // which would leave the CBE enabled when the app restarts. 
            _wasSetToBackgroundMode = false;
            
            // Sign-in is attempted only while online. Any failure is swallowed, except an expired
            // refresh token, which is passed to AccountManager together with the root frame.
            try
            {
                if (ApplicationContext.Services.AppSettings.Online)
                {
                    // Drive+ - silent sign if never signed in 
                    await ApplicationContext.Services.HereAccount.SilentSignInAsync(CancellationToken.None);
                }
            }
            catch (TermsAcceptanceRequiredException)
            {
                // no need to handle this one
            }
            catch (RefreshTokenExpiredException rtee)
            {
                AccountManager.HandleStartupSilentSignInRefreshTokenExpired(rtee, RootFrame);
            }
            catch (NotSignedInException)
            {
                // doesn't matter if the user is not signed in
            }
            catch (NetworkException)
            {
                // we need to ignore this too, otherwise the app will crash
            }
            catch (EmbargoedCountryException)
            {
                // don't care if a country is embargoed
            }
            catch (Exception)
            {
                // Failing to verify the user authentication should 
                // not cause any major problems to the user experience.
            }
            
            ApplicationContext.Services.FavoritesService.RetrieveFavorites();
            
            // Only a preserved instance with a live root visual can have a page whose presenter is
            // already loaded. A new instance goes through normal navigation instead.
            if (!isNewInstance && Application.Current.RootVisual != null)
            {
                PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                var ap = rootFrame.Content as ApplicationPage;
                bool isPageAppPage = ap != null;
                bool hasPresenter = isPageAppPage && !String.IsNullOrEmpty(ap.Presenter);
                bool isPresenterLoaded = hasPresenter && ap.PresenterLoaded;

                if (isPageAppPage)
                {
                    if (hasPresenter)
                    {
                        // A page whose presenter is already loaded gets only the resume event, so
                        // presenters are not created or initialised a second time.
                        if (isPresenterLoaded)
                        {
                            // Call the method that tells the page it's being activated from the background
                            // without doing the normal BeginInit, Init, and EndInit stuff.
                            ap.FireResumingFromBackgroundEvent();
                        }
                    }
                }
            }

            ApplicationContext.Services.MyRoute.ApplicationActivated();
        }

        /// <summary>
        /// The flag is cleared on deactivation, so the next activation turns analytics back on.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            ApplicationService.Suspend();

            _wasSetToBackgroundMode = false;
            ApplicationContext.Services.Analytics.Deactivate();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            ApplicationService.Shutdown();
        }

        private void Application_RunningInBackground(object sender, RunningInBackgroundEventArgs args)
        {
            var services = ApplicationContext.Services;
            var appSettings = services.AppSettings;

            appSettings.RunningInBackground = true;

            // With GPS power saving on and no active guidance, the app disables background
            // execution and does not stay in background mode. The flag stays false so the next
            // activation reactivates analytics.
            if (appSettings.GPSPowerSavingEnabled && !services.Guidance.IsNavigating)
            {
                // if GPS power saving is on and navigation is not active, the app 
                // will shut down in this call the ApplicationService.DisableCBE(...) 
                ApplicationService.DisableCBE();
                _wasSetToBackgroundMode = false;
                return;
            }

            // code to run when the application is suspending goes here
            ApplicationService.RunningInBackground();
            // Set only on the path that keeps running in the background. Application_Activated
            // reads it to skip reactivating analytics.
            _wasSetToBackgroundMode = true;
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Both values are null-checked because a failure can happen before services are set
            // up.
            if (ApplicationContext.Services.Analytics != null && e.Exception != null)
            {
                // Logged so that the exception appears in the logs
                ApplicationContext.Services.Analytics.LogError(e.Exception);
            }

            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Can fire before ApplicationService.Initialize, so Analytics may still be null.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            if (ApplicationContext.Services.Analytics != null && e.ExceptionObject != null)
            {
                // Logged so that the exception appears in the logs
                ApplicationContext.Services.Analytics.LogError(e.ExceptionObject);
            }
        }

        /// <summary>
        /// Called then the instance of the root frame of the Phone application is navigated
        /// </summary>
        /// <param name="sender">The <see cref="Microsoft.Phone.Controls.PhoneApplicationFrame"/> instance that triggered the event</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> that contains the event data</param>
        private void OnRootFrameNavigated(object sender, NavigationEventArgs e)
        {
            // Determine if the page being navigated to is an application page that's deriving
            // from ApplicationPage, and if it supports the Presenter concept.
            var ap = e.Content as ApplicationPage;
            bool isPageAppPage = ap != null;
            bool hasPresenter = isPageAppPage && !String.IsNullOrEmpty(ap.Presenter);
            bool isPresenterLoaded = hasPresenter && ap.PresenterLoaded;

            // Check to see if the page is an ApplicationPage and has the Presenter property set.
            if (isPageAppPage)
            {
                if (hasPresenter)
                {
                    // The Presenter property contains the assembly-qualified Type
                    // name for the corresponding presenter class. Get the Type,
                    // and instantiate the class so that it hooks up its handlers
                    // and initializes itself.
                    if (!isPresenterLoaded)
                    {
                        // Presenter holds an assembly-qualified type name. If it does not resolve,
                        // the type is null and CreateInstance throws.
                        Type presenterClassType = Type.GetType(ap.Presenter);
                        var presenter = LoadPresenterInstance(presenterClassType);

                        if (presenter != null)
                        {
                            presenter.SetApplicationPage(ap);
                            // Marked only when a presenter was created, so a later navigation to
                            // the same page does not attach a second presenter.
                            ap.PresenterLoaded = true;
                        }
                    }
                }
            }

            if (isPageAppPage)
            {
                // -=MICROSOFT NOTE=-
                // We're doing this assignment of the event handler twice, just in case the Presenter hasn't already
                // assigned the NavigatingFrom event handler for this ApplicationPage instance. If the Presenter assigns
                // it first, then we'll get duplicate event handler assignments unless we detach ourselves first.
                // To avoid manual tracking of whether we have or have not attached the event handler, we simply
                // detatch ourselves and then always attach the event handler.
                // Because the ApplicationPage defines the NavigatingFrom event, we're able to use
                // this trick to select which objects get the NavigatingFrom event when it fires.
                // All of the ApplicationPage instances will contain a Presenter-derived instance
                // to do the actual work, and they can individually detach/attach to these events,
                // and have and individual method called based on what the navigation event
                // arguments instance passed to the application. This allows a RootFrame-level
                // NavigatingFrom event to fire, and have multiple pages with their presenters selectively
                // decide if they need to do something.
                ap.NavigatingFrom -= OnNavigatingFromPage;
                ap.NavigatingFrom += OnNavigatingFromPage;
            }
            // Car location auto-saving stops on the car location page or when leaving the app, and
            // starts on every other navigation.
            UpdateCarLocationSavingSession(e.Uri);
        }

        /// <summary>
        /// Sent by an ApplicationPage to the Application object to indicate it is navigating somewhere else.
        /// Called when this ApplicationPage instance is navigating to another page.
        /// </summary>
        /// <param name="sender">The <see cref="Microsoft.Phone.Controls.PhoneApplicationFrame"/> instance that fired the NavigatingFrom event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigatingCancelEventArgs"/> instance containing the event data.</param>
        private void OnNavigatingFromPage(object sender, NavigatingCancelEventArgs e)
        {
            var mapOptionsPage = sender as MapOptionsPage;
            bool isOpeningManageMaps = (mapOptionsPage != null) && mapOptionsPage.IsOpeningManageMaps;
            // Raised only when leaving for an external URI. Going to Manage Maps from map options
            // also counts as external but is deliberately excluded.
            if (NavigatingFromApplication != null && e.Uri.IsExternalAddress() && !isOpeningManageMaps)
            {
                // NOTE: Some or all of this code is sourced from a snippet.
                // By having the application instance fire the navigatingFrom event here, this will also 
                // fire when you close the application by pressing the back button in any state where the GeoCoordinateWatcher 
                // is tracking your position: just after the app loads and it still queries the GeoCoordinateWatcher for your 
                // position, or during tracking. 
                NavigatingFromApplication(sender, e);
            }
        }

        private void UpdateCarLocationSavingSession(Uri uri)
        {
            // Lower-cased so the "mycarlocation" match is case-insensitive. A null URI counts as
            // not being that page.
            var uriString = uri == null ? null : uri.ToString().ToLowerInvariant();

            if (IsCarLocationPage(uriString) || (uri != null && uri.IsExternalAddress()))
            {
                ApplicationContext.Services.CarLocationAutoSaver.StopSession();
            }
            else
            {
                ApplicationContext.Services.CarLocationAutoSaver.StartSession();
            }
        }

        private static bool IsCarLocationPage(string uri)
        {
            return uri != null && uri.Contains("mycarlocation");
        }

        /// <summary>
        /// Loads the instance of the specified presenter.
        /// </summary>
        /// <param name="presenterType">The presenter class <see cref="Type" /> data.</param>
        /// <returns>The presenter instance for the specified type.</returns>
        private ApplicationPagePresenter LoadPresenterInstance(Type presenterType)
        {
            // Throws if the type does not derive from ApplicationPagePresenter or has no public
            // parameterless constructor.
            ApplicationPagePresenter presenter = (ApplicationPagePresenter)Activator.CreateInstance(presenterType);
            return presenter;
        }

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against running twice, which would attach every handler a second time.
            if (phoneApplicationInitialized)
            {
                return;
            }

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new Drive.Controls.Toolkit.TransitionFrame();

            // An application background brush is used only when the light theme is visible.
            // Otherwise the background is left null.
            RootFrame.Background = ((Visibility)Resources["PhoneLightThemeVisibility"] == Visibility.Visible) ?
                (Brush)Resources["UI_Application_Background_Brush"] : null;

            Utils.LocalizedStrings.SetAccountEndOfLifeStrings();

            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.Navigated += OnRootFrameNavigated;

            // support both Modern UI and Drive UI URIs for model/provider loading
            RootFrame.UriMapper = new Drive.Utils.UriMapper();

            SetupFlowDirection();

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void SetupFlowDirection()
        {
            string uiCulture = CultureInfo.CurrentUICulture.Name;
            // Only these three exact culture names switch to right-to-left. Neutral names such as
            // "ar" stay left-to-right.
            bool useRTLFlowDirection = uiCulture == "ar-SA" || uiCulture == "fa-IR" || uiCulture == "he-IL";

            RootFrame.FlowDirection = useRTLFlowDirection ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Does not wait on the remote analytics service
            AnalyticsHelper.LogStartupSettingsEvent(e.NavigationMode, e.Uri);

            // Turns off idle detection so the screen does not lock during navigation.
            // Application_Activated sets the same value again after a resume.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
