/*
 * Backs a debug menu page. Its boolean properties read and write DebugConfig flags directly, with
 * no state of their own. The constructor fills the page from the account and MCC services and
 * subscribes to page and account events. The account subscription is removed when the page leaves
 * the navigation journal. The remaining public methods run single debug actions: sign in or out,
 * clear the stored MCC, delete favorites, write the current route to isolated storage, or open
 * other debug pages.
 */
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Debug.Interfaces;
using Drive.Presenters.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using HERE.Account;
using Nokia.CALTATO;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Threading;
using System.Windows;

namespace Drive.Presenters.Pages
{
    public class DebugMenuPagePresenter : IDebugMenuPagePresenter
    {
        private IAccountService accountService;
        private IDebugMenuPage debugMenuPage;
        private IMccStorage mccStorage;
        private IFavoritesService favorites;
        private readonly IFtuService ftuService;

        #region Properties



        /// <summary>
        /// Each flag property passes straight through to DebugConfig, so a value set here is seen
        /// by every reader of that flag.
        /// </summary>
        public bool ShowReroutingDebugInfo
        {
            get
            {
                return DebugConfig.ShowReroutingDebugInfo;
            }
            set
            {
                DebugConfig.ShowReroutingDebugInfo = value;
            }
        }

        public bool NMAALoggingEnabled
        {
            get
            {
                return DebugConfig.NMAALoggingEnabled;
            }

            set
            {
                DebugConfig.NMAALoggingEnabled = value;
            }
        }

        public bool ShowReferencePositionIcon
        {
            get
            {
                return DebugConfig.ShowReferencePositionIcon;
            }

            set
            {
                DebugConfig.ShowReferencePositionIcon = value;
            }
        }

        public bool MapMatcherLogging
        {
            get
            {
                return DebugConfig.MapMatcherLogging;
            }

            set
            {
                DebugConfig.MapMatcherLogging = value;
            }
        }

        public bool PageCounterEnabled
        {
            get
            {
                return DebugConfig.PageCounterEnabled;
            }

            set
            {
                DebugConfig.PageCounterEnabled = value;
            }
        }


        public bool SimulateRemainingChargePercent
        {
            get
            {
                return DebugConfig.SimulateRemainingChargePercent;
            }

            set
            {
                DebugConfig.SimulateRemainingChargePercent = value;
            }
        }

        public bool MyRouteForceBackupCatalogEnabled
        {
            get
            {
                return DebugConfig.MyRouteForceBackupCatalogEnabled;
            }

            set
            {
                DebugConfig.MyRouteForceBackupCatalogEnabled = value;
                var dummy1 = ApplicationContext.Services.MyRouteAvailability;
            }
        }

        public bool RunBackgroundAgentContinuously
        {
            get
            {
                return DebugConfig.RunBackgroundAgentContinuously;
            }
            set
            {
                DebugConfig.RunBackgroundAgentContinuously = value;
            }
        }


        #endregion
        /// <summary>
        /// The page must also be an ApplicationPage; otherwise the journal subscription in the
        /// constructor dereferences null.
        /// </summary>
        public DebugMenuPagePresenter(IDebugMenuPage page)
        {
            debugMenuPage = page;

            accountService = ApplicationContext.Services.HereAccount;
            mccStorage = ApplicationContext.Services.MccStorage;
            favorites = ApplicationContext.Services.FavoritesService;
            ftuService = ApplicationContext.Services.Ftu;

            // The initial signed-in flag comes from the service; later changes arrive through
            // AccountChanged.
            debugMenuPage.IsSignedIn = accountService.SignedInAccount != null;

            debugMenuPage.NavigatedTo += OnNavigatedTo;
          
            // The handler sets IsSignedIn to true for a non-null account and to false for null, so
            // sign-out is covered too.
            accountService.AccountChanged += OnSignInSucceeded;

            // Clean up events which have to listen to service notifications.
            (page as ApplicationPage).RemovedFromJournal += OnRemovedFromJournal;

            // The page shows the MCC currently held by the storage service.
            debugMenuPage.SavedMcc = mccStorage.Mcc;
        }

        private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // The dark theme is added again only when the user comes back to this page.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                FwUtils.AddDarkTheme();           
            }
        }
     
        /// <summary>
        /// Detaching here stops the account service from keeping a reference to this presenter once
        /// the page is gone from the journal.
        /// </summary>
        private void OnRemovedFromJournal(object sender,
            System.Windows.Navigation.JournalEntryRemovedEventArgs e)
        {
            accountService.AccountChanged -= OnSignInSucceeded;
        }

        private void OnSignInSucceeded(object sender, IAccount account)
        {
            debugMenuPage.IsSignedIn = account != null;
        }

        /// <summary>
        /// Toggles the account state: with no account it opens the sign-in page, if the resolver
        /// returns a name; otherwise it signs out. The method is async void, so callers cannot
        /// await it.
        /// </summary>
        public async void SingInOut()
        {
            if (accountService.SignedInAccount == null)
            {
                string signInPageName = HERE.Account.Phone.AccountManager.PageNameResolver.GetAccountPageName(HERE.Account.AccountPages.SignIn);
                if (signInPageName != null)
                {
                    NavigationHelper.Navigate(signInPageName);
                }
            }
            else
            {
                await accountService.SignOutAsync(CancellationToken.None);
            }
        }

        /// <summary>
        /// After deleting, the page is refreshed with the storage's current MCC before the
        /// application is terminated.
        /// </summary>
        public void DeleteSavedMcc()
        {
            mccStorage.DeleteSavedMcc();

            debugMenuPage.SavedMcc = mccStorage.Mcc;
            Application.Current.Terminate();
        }

        /// <summary>
        /// Fire-and-forget: the caller returns before removal completes.
        /// </summary>
        public async void DeleteAllFavorites()
        {
            await favorites.RemoveAllAsync();
        }

        public void OnOrientationChanged(Microsoft.Phone.Controls.OrientationChangedEventArgs e)
        {
            debugMenuPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        #region Navigation methods

        /// <summary>
        /// Each navigation method opens a fixed debug page path.
        /// </summary>
        public void NavigateToAssemblyInfoPage()
        {
            NavigationHelper.Navigate("/Pages/Debug/AssemblyInfoPage.xaml");
        }

        public void NavigateToDaylightInfoPage()
        {
            NavigationHelper.Navigate("/Pages/Debug/DaylightInfoPage.xaml");
        }

        public void NavigateToGPSSimulatorPage()
        {
            NavigationHelper.Navigate("/Pages/Debug/GPSSimulatorPage.xaml");
        }

        public void NavigateToIsolatedStorageBrowserPage()
        {
            NavigationHelper.Navigate("/Pages/Debug/IsolatedStorageBrowserPage.xaml");
        }

        public void DumpGuidanceRouteData()
        {
            // The route to the final destination is written, else the model's current route (as
            // the navigation page draws it); without one, the method just shows a message.
            IRoute route = ApplicationContext.Services.Guidance.RouteToFinalDestination ?? ApplicationModel.Instance.CurrentRoute;
            // Written on both paths and shown in a message box at the end.
            string message;
            if (route != null)
            {
                StringBuilder sb = new StringBuilder("Route data:\n");
                // The tick count makes each dump's file name distinct, as in "Route data
                // <ticks>.txt"; FileMode.Create would replace a file that has the same name.
                string fileName = "Route data " + DateTime.Now.Ticks + ".txt";
                sb.AppendLine("Distance: " + route.Length);
                sb.AppendLine("Duration: " + route.Duration);
                sb.AppendLine("Maneuvers:");
                // The post-increment numbers maneuvers from 0, so the first line reads "Maneuver
                // 0".
                int index = 0;
                foreach (IManeuver maneuver in route.Maneuvers)
                {
                    sb.AppendLine("Maneuver " + index++ + ": [Icon id: " + maneuver.IconId + "], "
                        + "[latlon: " + maneuver.GeoCoordinates.Latitude + ", " + maneuver.GeoCoordinates.Longitude + "]");
                }
                // The using blocks dispose the storage and the writer even if writing throws.
                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (StreamWriter streamWriter = new StreamWriter(new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, isolatedStorageFile)))
                    {
                        streamWriter.Write(sb.ToString());
                        streamWriter.Close();
                    }
                }
                message = "Route info dumped to " + fileName;
            }
            else
            {
                message = "No route to dump.";
            }

            MessageBox.Show(message);
        }

        public void NavigateToDrawerMenuAnimationOptionsPage()
        {
            NavigationHelper.Navigate("/Pages/Debug/DrawerMenuAnimationOptionsPage.xaml");
        }        

        #endregion
    }
}
