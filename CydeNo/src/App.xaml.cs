namespace CydeNo
{
    using HERE.Account.Phone;
    using HERE.Analytics.Phone;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Info;
    using Microsoft.Phone.Maps;
    using Microsoft.Phone.Shell;
    using CydeNo.i18n;
    using CydeNo.Logging;
    using CydeNo.Navigation;
    using CydeNo.Navigation.Mapper;
    using CydeNo.OneWorld;
    using CydeNo.Services;
    using CydeNo.Services.Analytics;
    using CydeNo.Services.Events;
    using CydeNo.UIComponents.Helper;
    using CydeNo.UIProcess;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using HERE.Common;

    /// <summary>
    /// Provides easy access to the root frame of the Phone Application.
    /// </summary>
    public class App : Application
    {

        #region Properties
        /// <summary>
        /// The store version for the app
        /// </summary>
        public static readonly Version Version = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version;

        private static Stopwatch startupTimeCounter;
        private bool phoneApplicationInitialized;
        private bool _contentLoaded;
        private readonly LatestWinsTaskExecutor _silentSignInExecutor = new LatestWinsTaskExecutor();

        /// <summary>
        /// Gets the Silverlight RootFrame
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            startupTimeCounter = new Stopwatch();
            startupTimeCounter.Start();

            // set app environment to release version in any case
            AppEnvironment.IsTesting = false;
            // These GetType calls exist only to touch the static members so they are set up during
            // construction, before the services below use them.
            MapsSettings.IsMapsDisabled.GetType();

            // set app environment type (depending on build script)
            AppEnvironment.Type = EnvironmentType.ReleaseBeta;

            ScreenHelper.ScaleFactor.GetType();

            // Standard Silverlight initialization
            this.InitializeComponent();

            // A PhoneApplicationService must exist before its Current is added to the lifetime
            // objects and its lifecycle events are wired below.
            if (PhoneApplicationService.Current == null)
            {
                new PhoneApplicationService();
            }

            // Load/Restore our settings
            var settingsService = SettingsService.Current;

            // enable analytics
            Client.Initialize(Assembly.GetExecutingAssembly().GetName().Version.ToString(4));
            var analyticsService = new AnalyticsService();

            // We want the AnalyticsService to be added before the settings service so that we can use it to push
            // analytics instrumentation for when we shut down/deactivate.
            ApplicationLifetimeObjects.Add(PhoneApplicationService.Current);
            // Lifetime objects get their start and exit calls in the order they are added, so the
            // settings are loaded before MapService reads SdkSettings.
            ApplicationLifetimeObjects.Add(settingsService);
            ApplicationLifetimeObjects.Add(new PlaceService());
            ApplicationLifetimeObjects.Add(analyticsService);
            ApplicationLifetimeObjects.Add(new ScbeService());

            // The account initialization service takes the analytics service created above, so it
            // must be added after that service exists.
            ApplicationLifetimeObjects.Add(new HereAccountInitializationService(analyticsService));

            ApplicationLifetimeObjects.Add(new MapService(settingsService.SdkSettings));
            ApplicationLifetimeObjects.Add(new ShortenUrlService());
            if (PhoneApplicationService.Current != null)
            {
                // Lifecycle handlers are subscribed after all lifetime objects are added, so the
                // services exist when Launching or Activated is raised.
                PhoneApplicationService.Current.Launching += this.OnApplicationLaunching;
                PhoneApplicationService.Current.Activated += this.OnApplicationActivated;
                PhoneApplicationService.Current.Deactivated += this.OnApplicationDeactivated;
                PhoneApplicationService.Current.Closing += this.OnApplicationClosing;
            }

            // Global handler for uncaught exceptions. 
            // Note that exceptions thrown by ApplicationBarItem.Click will not get caught here.
            UnhandledException += OnApplicationUnhandledException;

            // Standard Silverlight initialization
            this.InitializePhoneApplication();

            // Attach the OnPageNavigated method to the Navigated event
            if (RootFrame != null)
            {
                RootFrame.Navigated += this.OnPageNavigated;
            }

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                if (PhoneApplicationService.Current != null)
                {
                    PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                }
            }
        }

        #endregion

        #region Performance measuring

        /// <summary>
        /// Measure how long an action will take to complete
        /// Usage is simple:
        /// <code>
        /// App.Benchmark( () => {
        ///        // call some code that you want to check the time it will take to execute
        ///        MyClass.CallSomeMethod(); // 25 ms
        /// });
        ///  </code>
        /// </summary>
        /// <param name="action">
        /// Action to take
        /// </param>
        /// <param name="memberName">
        /// Member Name, Auto generated/populated via CallerMemberName
        /// </param>
        public static void Benchmark(Action action, [CallerMemberName] string memberName = "")
        {
            Stopwatch sw = Stopwatch.StartNew();
            action();
            sw.Stop();
        }

        /// <summary>
        /// This returns the elapsed startup time once and then clears the counter, so any later
        /// call returns 0.
        /// </summary>
        internal static long StopStartupTimeCounter()
        {
            if (startupTimeCounter == null)
                return 0;

            startupTimeCounter.Stop();
            var elapsed = startupTimeCounter.ElapsedMilliseconds;
            startupTimeCounter = null;
            return elapsed;
        }

        #endregion

        #region Application life cycle and event handlers

        /// <summary>
        /// Code to execute when the application is launching (eg, from Start)
        /// This code will not execute when the application is reactivated
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnApplicationLaunching(object sender, LaunchingEventArgs e)
        {
            // Applying the template here makes sure the frame's template parts exist before the
            // first page is shown.
            RootFrame.ApplyTemplate();

            var place = PlaceService.Current;
            var analytics = AnalyticsService.Current;

            if (place != null && analytics != null)
            {
                place.TrackingEnabled = analytics.AnalyticsEnabled;
            }
        }

        /// <summary>
        /// Code to execute when the application is activated (brought to foreground)
        /// This code will not execute when the application is first launched
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Activated event arguments</param>
        protected virtual async void OnApplicationActivated(object sender, ActivatedEventArgs e)
        {
            PlaceService.CheckForIncompleteUpload();
            
            // Restore application's state after it's been closed by the user. If it was tombstoned instead, 
            // ApplicationLifetimeObjectManager will handle restoring the state.
            if (RootFrame != null)
            {
                var uriMapper = RootFrame.UriMapper as NokiaUriMapper;
                if (uriMapper != null)
                {
                    uriMapper.RestoreTombstone();
                }
            }

            var place = PlaceService.Current;
            var analytics = AnalyticsService.Current;

            // AnalyticsService.Current is used here before the null check below, so this handler
            // expects the analytics service to exist when the app is activated.
            analytics.PhoneServiceIsActivated();

            if (place != null && analytics != null)
            {
                place.TrackingEnabled = analytics.AnalyticsEnabled;
            }

            // The account session is resumed last, after the URI state and tracking flag are
            // restored.
            await AccountManager.AccountService.ResumeAsync();
        }

        /// <summary>
        /// Code to execute when the application is deactivated (sent to background)
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnApplicationDeactivated(object sender, DeactivatedEventArgs e)
        {
            // Save any state to the isolated storage
            if (RootFrame != null)
            {
                var uriMapper = RootFrame.UriMapper as NokiaUriMapper;
                if (uriMapper != null)
                {
                    // The URI mapper state is saved on deactivation so OnApplicationActivated can
                    // restore it through RestoreTombstone.
                    uriMapper.SaveTombstone();
                }
            }

            // Reset the map geoCoordinate to North Up
            if (MapService.Current.MapControl != null)
            {
                // The map is turned back to north up before the app goes to the background, so it
                // resumes facing north.
                MapService.Current.MapControl.ResetToNorthUp();
            }

            // Cancel the SCBE synchronization, if any
            var scbeService = ScbeService.Current;
            if (scbeService != null)
            {
                scbeService.CancelSync();
            }

            // Statistics collected so far are flushed now because the process may be ended while
            // it is in the background.
            LogMapEngineStatistics();
            _silentSignInExecutor.CancelOwnedTask();
        }

        /// <summary>
        /// Code to execute on unhandled exceptions
        /// </summary>
        /// <param name="sender">Object in the application which cause the unhandled exception</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnApplicationUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // an unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }

            // Alternatively you could choose to handle the exception by setting e.Handled to true
            if (e != null && e.ExceptionObject != null)
            {
                HandleException(e.ExceptionObject);
            }
        }

        #endregion

        #region private methods

        private void HandleException(Exception exception)
        {
            // Crash reports need the analytics service; if it does not exist yet, the exception is
            // not reported.
            if (AnalyticsService.Current == null)
            {
                return;
            }

            string message = exception.Message;
            string stack = exception.StackTrace;
            string exceptionString = exception.ToString();

            if (!string.IsNullOrEmpty(exceptionString))
            {
                AnalyticsEventArgs errorArgs = new AnalyticsEventArgs(data: new Dictionary<object, object>
                {
                    { AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.FatalException },
                    { AnalyticsService.HACLogParameters.ExceptionMessage, message },
                    { AnalyticsService.HACLogParameters.ExceptionStackTrace, stack ?? ""},
                    { AnalyticsService.HACLogParameters.Exception, exceptionString },
                });

                AnalyticsService.Current.FireAnalyticsEvent(this, errorArgs);
            }
        }

        /// <summary>
        /// Code to execute when the application is closing (eg, user hit Back)
        /// This code will not execute when the application is deactivated
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event arguments</param>
        private void OnApplicationClosing(object sender, ClosingEventArgs e)
        {
            // Save any state to the isolated storage - there's no tombstoning here
            this.LogMapEngineStatistics();
            // The map control's native engine is stopped only on close; deactivation leaves it
            // running so the app can resume.
            MapControl.SpinDown();

            // Cancel the SCBE synchronization, if any
            var scbeService = ScbeService.Current;
            if (scbeService != null)
            {
                scbeService.CancelSync();
            }

            _silentSignInExecutor.CancelOwnedTask();
        }

        private void OnApplicationLoaded(object sender)
        {
            // A one-second single-shot timer delays account sign-in, tile cleanup and the
            // positioning check until the first page has loaded and rendered.
            DispatcherTimer timer = new DispatcherTimer();
            EventHandler listener = null;
            listener = async (s, e) =>
            {
                // The listener detaches and stops the timer on its first tick, so this body runs
                // only once for each call to OnApplicationLoaded.
                timer.Tick -= listener;
                if (timer.IsEnabled)
                {
                    timer.Stop();
                }

                timer = null;

                // check if location helper dialog should be shown (except for main page, place details and geoguidance)
                var page = sender as PhoneApplicationPage;

                // The positioning prompt is skipped on pages that handle location themselves; the
                // walk guidance page still gets it only when the app was started from the main
                // entry point.
                if (page != null
                    && !(page is PlaceDetails)
                    && !(page is Nearby)
                    && !(page is Directions)
                    && !(page is ManageMapsPage)
                    && (!(page is WalkGuidancePage) || NokiaUriMapper.EntryPoint == AppEntrypoint.Main))
                {
                    LocationHelper.CheckPositioningEnabled(true, true);
                }

                ShellTileHelper.CleanupTiles();

                // Venues stay off while first-time use is running and turn on through
                // ExecuteOnFtuFinished once it is over.
                MapService.Current.MapControl.AreVenuesEnabled = AccountManager.FtuService.IsFirstTimeUse == false;
                if (MapService.Current.MapControl.AreVenuesEnabled == false)
                {
                    ExecuteOnFtuFinished(() => { MapService.Current.MapControl.AreVenuesEnabled = true; });
                }

                if (ChinaConfiguration.IsChinaVariant == true)
                {
                    await ScbeService.Current.InitChinaVariantScbe();
                    Deployment.Current.Dispatcher.EnsureSync(() => FavoritesHelper.FetchFavorites());
                }
                else
                {
                    try
                    {
                        // The silent sign-in goes through the latest-wins executor so that
                        // deactivating or closing the app can cancel it through CancelOwnedTask.
                        await _silentSignInExecutor.ExecuteAsync(token => AccountManager.AccountService.SilentSignInAsync(token));
                        // Favorites are fetched only after sign-in succeeds or fails with
                        // NotSignedInException; after any other sign-in exception they are not
                        // fetched on this load.
                        Deployment.Current.Dispatcher.EnsureSync(() => FavoritesHelper.FetchFavorites());
                    }
                    catch (HERE.Account.Exceptions.TermsAcceptanceRequiredException ex)
                    {
                        // IMPORTANT NOTE: Even if the terms are not accepted, we can continue probing the user.
                    }
                    catch (HERE.Account.Exceptions.RefreshTokenExpiredException ex)
                    {
                        // An expired refresh token is the only sign-in failure that is passed to
                        // AccountManager together with the root frame, so it can act on the frame;
                        // every other failure is left here.
                        AccountManager.HandleStartupSilentSignInRefreshTokenExpired(ex, this.RootFrame);
                    }
                    catch (HERE.Account.Exceptions.EmbargoedCountryException ex)
                    {
                        // IMPORTANT NOTE: Even if the user is in an embargoed country, we can continue probing just against the map service.
                    }
                    catch (HERE.Account.Exceptions.NotSignedInException ex)
                    {
                        // IMPORTANT NOTE: Even if the user has problems with authentication/authorization, we can continue probing the user.
                        // It breaks some service/functionality expecting the user to be authenticated/authorized, but some core functionality 
                        // should continue working.
                        Deployment.Current.Dispatcher.EnsureSync(() => FavoritesHelper.FetchFavorites());
                    }
                    catch (HERE.Account.Exceptions.NetworkException ex)
                    {

                        // IMPORTANT NOTE: This will happen after every single reset, which is really common during development and testing on Vivid env.
                        // Note that the retries for establishing connectivity are normally done at the platform level, so it is understandable that
                        // this will not happen the first time, but normally the second or third time.
                    }
                    catch (Exception ex)
                    {
#pragma warning disable CA1031
                        DebugExtensions.Catch(ex);
#pragma warning restore CA1031
                    }
                }
            }; // EVENT LISTENER


            timer.Tick += listener;
            timer.Interval = TimeSpan.FromMilliseconds(1000.0);
            timer.Start();
        }

        /// <summary>
        /// Executes the function on ftu finished.
        /// </summary>
        /// <param name="action">The action.</param>
        private void ExecuteOnFtuFinished(Action action)
        {
            NavigatingCancelEventHandler handler = null;
            // The handler stays attached through every navigation into a "/HERE." page and every
            // navigation made while first-time use is still running; it detaches and runs the
            // action once, on the first navigation that meets neither condition.
            handler = (arg, navigation) =>
            {
                //remove handler if not redirection to FTU pages
                if (navigation.Uri.ToString().StartsWith("/HERE.") == false && AccountManager.FtuService.IsFirstTimeUse == false)
                {
                    this.RootFrame.Navigating -= handler;
                    action();
                }
            };

            this.RootFrame.Navigating += handler;
        }

        /// <summary>
        /// Code to execute when legal terms are accepted.
        /// </summary>
        private void OnLegalAccepted()
        {
            // Defaults are skipped when the stored state is a MapNavigationMessage, so a pending
            // map navigation keeps its own view.
            if (Storage.GetState() is MapNavigationMessage == false)
            {
                MapService.Current.ApplyDefaults();
            }
        }

        /// <summary>
        /// Log accumulated native map engine statistics
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Navigation event arguments</param>
        private void OnPageNavigated(object sender, NavigationEventArgs e)
        {
            // Statistics are flushed only on forward navigation to internal pages other than the
            // main page; back navigation and external app URIs do not trigger a flush.
            if (e.NavigationMode == NavigationMode.New
                && e.Uri != null
                && !string.IsNullOrEmpty(e.Uri.OriginalString)
                && !e.Uri.OriginalString.Contains("Main")
                && !e.Uri.OriginalString.Contains("app://external/"))
            {
                LogMapEngineStatistics();
            }
        }

        /// <summary>
        /// Flushes the accumulated map engine statistics
        /// </summary>
        private void LogMapEngineStatistics()
        {
            if (AnalyticsService.Current == null)
            {
                return;
            }

            var statistics = MapEngineStatistics.Current.RetrieveEvents();
            foreach (var item in statistics)
            {
                var data = new Dictionary<object, object>();
                foreach (var param in item.Parameters)
                {
                    // Null keys and repeated keys are dropped because Dictionary.Add would throw
                    // on them; when a key repeats, the first value is kept.
                    if (param.Key != null && !data.ContainsKey(param.Key))
                    {
                        data.Add(param.Key, param.Value);
                    }
                }

                // Each engine event becomes its own analytics event of the NmaaStatistics type,
                // named after the engine event.
                AnalyticsService.Current.FireAnalyticsEvent(this, new AnalyticsEventArgs(data) { EventType = AnalyticsService.HACActivity.NmaaStatistics, Activity = item.Name });
            }
        }

        /// <summary>
        /// Code to execute if a navigation fails
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event arguments</param>
        private void OnRootFrameNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (e != null && e.Exception != null)
            {
                this.HandleException(e.Exception);
            }

            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        /// <summary>
        /// Do not add any additional code to this method
        /// </summary>
        private void InitializePhoneApplication()
        {
            // The flag stops a second frame and a second set of handlers from being created if
            // this method is called again.
            if (this.phoneApplicationInitialized)
            {
                return;
            }
            MapTransitionFrame frame = new MapTransitionFrame();

            RootFrame = frame;
            // The frame is not assigned to RootVisual until its first navigation finishes, which
            // keeps a blank frame from being drawn.
            RootFrame.Navigated += this.CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += this.OnRootFrameNavigationFailed;

            // set the external uri mapper
            RootFrame.UriMapper = new NokiaUriMapper();

            RootFrame.Language = XmlLanguage.GetLanguage(Helper.GetCurrentLanguage.Name);

            RootFrame.Loaded += new RoutedEventHandler(this.OnApplicationLoading);

            this.phoneApplicationInitialized = true;

            NavigatedEventHandler listener = null;
            // This listener stays on the Navigated event for as long as first-time use is running,
            // so each navigation during it attaches a fresh Loaded handler; once first-time use is
            // over it detaches on the next navigation.
            listener = (s, e) =>
                {
                    if (AccountManager.FtuService.IsFirstTimeUse == false)
                    {
                        this.RootFrame.Navigated -= listener;
                    }

                    PhoneApplicationPage page = Application.Current.GetCurrentPage();

                    if (page != null)
                    {
                        RoutedEventHandler loadedHandler = null;
                        loadedHandler = (ls, le) =>
                            {
                                // The Loaded handler always detaches itself, but it starts the
                                // delayed startup work only when first-time use is over at the
                                // time the page loads.
                                if (AccountManager.FtuService.IsFirstTimeUse == false)
                                {
                                    this.OnApplicationLoaded(ls);
                                }

                                page.Loaded -= loadedHandler;
                            };
                        page.Loaded += loadedHandler;
                    }
                };

            this.RootFrame.Navigated += listener;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Remove this handler since it is no longer needed
            this.RootFrame.Navigated -= this.CompleteInitializePhoneApplication;

            // Set the root visual to allow the application to render
            this.RootVisual = RootFrame;
        }

        private void OnApplicationLoading(object sender, RoutedEventArgs args)
        {
            // For the abroad notification bubble, detect if we're online while roaming
            if (CommunicationHelper.CheckIsOnlineInRoaming())
            {
                // LastAbroadNotification starts as DateTime.MinValue until a warning has been
                // shown, so MinValue means the user has never been warned and the dialog shows on
                // the first roaming start.
                var lastNotification = SettingsService.Current.ApplicationSettings.LastAbroadNotification;

                // Show the message every month.
                var oneMonthLater = lastNotification != DateTime.MinValue 
                    && DateTime.Now.ToUniversalTime().Subtract(lastNotification).TotalDays > 29;

                if (lastNotification == DateTime.MinValue || oneMonthLater)
                {
                    // The timestamp is stored before the modal dialog so the monthly interval
                    // counts from when the warning was shown, not from when it was closed.
                    SettingsService.Current.ApplicationSettings.LastAbroadNotification = DateTime.Now;

                    var caption = LocalizedResourceStrings.DIALOG_OFFLINE_ROAMING_TITLE;
                    var message = LocalizedResourceStrings.DIALOG_OFFLINE_ROAMING_MESSAGE;
                    MessageBox.Show(message, caption, MessageBoxButton.OK);
                }
            }

            // After first-time use the defaults apply straight away; during first-time use they
            // wait for the first navigation that leaves the "/HERE." pages after first-time use
            // has ended.
            if (AccountManager.FtuService.IsFirstTimeUse == false)
            {
                this.OnLegalAccepted();
            }
            else
            {
                this.ExecuteOnFtuFinished(this.OnLegalAccepted);
            }

            // The handler removes itself so the roaming check and the legal-terms defaults run
            // once per frame load, not on every later Loaded event.
            this.RootFrame.Loaded -= this.OnApplicationLoading;
        }


        #endregion

        #region Initialize Component
        /// <summary>
        /// Initializes the component.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            global::System.Windows.Application.LoadComponent(this, new global::System.Uri("/CydeNo;component/App.xaml", global::System.UriKind.Relative));
        }
        #endregion Initialize Component
        #endregion

    }
}
