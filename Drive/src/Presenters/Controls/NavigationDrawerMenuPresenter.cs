/*
 * Connects the navigation drawer's tiles to their actions. The constructor subscribes handlers to
 * the page's tile-click events and to account changes. Each handler then navigates, shows a dialog
 * or calls a service reached through the shared service factory. Feedback and sign-in are wrapped
 * in an action that runs at once when the app settings report online, or is otherwise handed to
 * the page's go-online dialog. Account changes refresh the page's signed-in flag and menu layout
 * on the UI thread.
 */
using System;
using System.Device.Location;
using Drive.Common.Assets.i18n;
using Drive.Core;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.MapsBackend.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Presenters.CommonActions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Presenters.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using HERE.Account;
using static HERE.Account.Phone.AccountManager;
using HERE.Analytics.Phone;
using System.Threading;

namespace Drive.Presenters.Controls
{
    public class NavigationDrawerMenuPresenter
    {
        /// <summary>
        /// Source of every service used here; the private properties below read it on each access
        /// instead of caching the service.
        /// </summary>
        private Services.Interfaces.IServiceFactory factory;
        private IRichMapPresenter mapPresenter;
        private INavigationPage navigationPage;

        private IAnalyticsService Analytics
        {
            get { return factory.Analytics; }
        }
        private IMyRouteAvailabilityService MyRouteAvailability
        {
            get { return factory.MyRouteAvailability; }
        }
        private IAccountService Account
        {
            get { return factory.HereAccount; }
        }
        private ILicenseService License
        {
            get { return factory.LicenseService; }
        }
        private IPositioningService Positioning
        {
            get { return factory.Positioning; }
        }
        private IAppSettingsService AppSettings
        {
            get { return factory.AppSettings; }
        }

        /// <summary>
        /// The factory must be assigned before the Account subscription at the end, since that
        /// property reads it. The class has no method that detaches these handlers.
        /// </summary>
        public NavigationDrawerMenuPresenter(Services.Interfaces.IServiceFactory factory, INavigationPage navigationPage, IRichMapPresenter mapPresenter)
        {
            this.navigationPage = navigationPage;
            this.mapPresenter = mapPresenter;
            this.factory = factory;

            navigationPage.MyRouteTileClick += OnMyRouteTileClick;
            navigationPage.SaveLocationTileClick += OnSaveLocationTileClick;
            navigationPage.FeedbackTileClick += OnFeedbackTileClick;
            navigationPage.SignInTileClick += OnSignInTileClick;
            navigationPage.UpgradeTileClick += OnUpgradeTileClick;
            navigationPage.MyCarLocationTileClick += OnMyCarLocationTileClick;
            navigationPage.OutdoorAdsTileClick += OnOutdoorAdsTileClick;
            Account.AccountChanged += OnAccountChanged;
        }

        private void OnMyCarLocationTileClick(object sender, EventArgs e)
        {
            MyCarLocationStore myCarLStore = new Services.MyCarLocationStore();
            MyCarLocationModel myCarLocation = myCarLStore.GetCarLocationModel();
            ISimplePositioningService sposService = this.factory.SensorsPositionService;
            // The position check applies only when no car location is stored; with a stored
            // location the tile proceeds even without a position fix.
            if (myCarLocation.CarLocation == null)
            {
                if ((sposService.Position == null) || (sposService.Position.IsUnknown))
                {
                    Dialog dialog = new Dialog { FullScreen = true, Message = StringResources.wp_drive_myCarLocation_errorNoPositionFound_e0g };
                    dialog.Show(this.navigationPage as IDialogPage, 3000);
                    return;
                }
            }
            // The info page keeps opening until this setting records it as shown; after that the
            // tile goes straight to the car location page.
            if (!ApplicationContext.Services.AppSettings.MyCarLocationInfoShown)
            {
                NavigationHelper.Navigate("/Pages/MyCarLocationInfoPage.xaml");
            }
            else
            {
                NavigationHelper.Navigate("/Pages/MyCarLocationPage.xaml");
            }
        }

        private void OnMyRouteTileClick(object sender, EventArgs e)
        {
            // Availability alone picks the destination: the commute list when commuting can start,
            // the error page otherwise.
            if (MyRouteAvailability.CanStartCommuting)
            {
                NavigationHelper.Navigate("/Pages/CommuteListPage.xaml");
            }
            else
            {
                NavigationHelper.Navigate("/Pages/CommuteErrorPage.xaml");
            }
        }

        private void OnSaveLocationTileClick(object sender, EventArgs e)
        {
            ISaveLocationPresenter presenter = new SaveLocationPresenter();
            // The map's current center is what gets saved, not the device position.
            presenter.SaveCurrentLocationToFavorites(navigationPage as ApplicationPage, mapPresenter.Center);
        }

        private void OnFeedbackTileClick(object sender, EventArgs e)
        {
            // Built as a closure so the same work can run now or be passed to the go-online
            // dialog; the license id is read when the action runs, not when it is created.
            Action feedbackAction = () =>
            {
                var licenseService = ApplicationContext.Services.LicenseService;

                var feedbackConfig = new FeedbackConfig(AppResources.Get<string>("NPS.ProjectId"))
                {
                    SourceId = AppResources.Get<string>("NPS.SourceId"),
                    Release = ApplicationService.GetCurrentVersionNumber(),
                    ApplicationName = ApplicationService.ProductName,
                    Style = FeedbackConfig.UIStyle.Default,
                    SupportedOrientations = Microsoft.Phone.Controls.SupportedPageOrientation.PortraitOrLandscape,
                    Environment = FeedbackConfig.FeedbackEnvironment.PROD,
                    EmailOptIn = true,
                    ForceDarkTheme = true,
                    GenericName1 = "LicenseID",
                    GenericValue1 = licenseService.LicenseId
                };
                Analytics.LaunchFeedbackPage(feedbackConfig);
            };

            // When offline, the action is handed to the page's dialog instead of being run here.
            if (!AppSettings.Online)
            {
                this.navigationPage.ShowGoOnlineDialog(StringResources.wp7_drive_nps_goonline_dlg, feedbackAction);
            }
            else
            {
                feedbackAction();
            }
        }

        private async void OnSignInTileClick(object sender, EventArgs e)
        {
            // The tile toggles: a signed-in account means sign out, no account means sign in.
            if (Account.SignedInAccount != null)
            {
                // if user is signed in sign him off when click on SignOut
                Analytics.LogEvent("SignOut");
                // Any exception from sign-out is swallowed, and the SignOut event is logged
                // beforehand whether or not it succeeds.
                try
                {
                    await Account.SignOutAsync(CancellationToken.None);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // if user is not signed in sign him in when click on SignIn
                Action signInAction = () =>
                {
                    Analytics.LogEvent("SignIn");
                    var accountPageName = PageNameResolver.GetAccountPageName(AccountPages.SignIn);
                    // A null page name means no navigation, although the SignIn event has already
                    // been logged.
                    if (accountPageName != null)
                    {
                        NavigationHelper.Navigate(new Uri(accountPageName, UriKind.RelativeOrAbsolute));
                    }
                };

                if (!AppSettings.Online)
                {
                    navigationPage.ShowGoOnlineDialog(StringResources.wp8_drive_SignIn_go_online, signInAction);
                }
                else
                {
                    signInAction();
                }
            }
        }

        private void OnUpgradeTileClick(object sender, EventArgs e)
        {
            Analytics.LogEvent("Upgrade");
            OpenInAppPurchasingAction.OpenInAppPurchasePage();
        }

        private void OnOutdoorAdsTileClick(object sender, EventArgs e)
        {
            // Pack-style path, so the page is loaded from another assembly's component resources.
            const string outdoorAdsPage = "/Nokia.AdCollector;component/Pages/CampaignsWalletPage.xaml";
            NavigationHelper.Navigate(outdoorAdsPage);
        }

        private void OnAccountChanged(object sende, IAccount account)
        {
            // The page properties are set inside a UI-thread callback; a null account marks the
            // user as signed out before the menu grid is rebuilt.
            FwUtils.RunInUiThread(() =>
            {
                navigationPage.IsSignedIn = account != null;
                navigationPage.DrawerMenu.UpdateMenuGridLayout();
            });
        }
    }
}
