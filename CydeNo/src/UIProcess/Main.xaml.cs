/*
 * Main map page of the app: it wires the application bar commands, then on each arrival prepares
 * the map, shows whatever markers the incoming navigation message carries and reports startup
 * time. OnNavigatedTo resets the map offset and continues out of the first-time-use flow. It
 * restores a stored DefaultMapNavigationMessage and decides whether the page was opened from
 * another app through a protocol link. For protocol links it reverse geocodes a bare centre into a
 * pin. BindEvents and UnbindEvents attach and detach matching handler sets, and IsStateStorable
 * always stores a fresh default map message. Leaving the page forward closes the info bubble and
 * hides the application bar, and arriving again shows the bar.
 */
using Microsoft.Phone.Shell;
using CydeNo.DataTypes;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Events;
using static CydeNo.Services.Storage;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.LiveSight;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIProcess.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CydeNo.Navigation;
using CydeNo.Navigation.Mapper;
using CydeNo.Navigation.Mapper.Protocol;
using HERE.Account;
using System.Threading.Tasks;
using CydeNo.OneWorld;
using System.Device.Location;
using CydeNo.i18n;
using HERE.Account.Phone;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;


namespace CydeNo.UIProcess
{
    public partial class Main : AppBasePage
    {
        /// <summary>
        /// URI to the markup file
        /// </summary>
        public const string PageUrl = "/CydeNo;component/UIProcess/Main.xaml";

        /// <summary>
        /// Shared by the constructor and OnNavigatedTo, which set the feedback menu item's
        /// visibility, and by the feedback click handler, which shows its component.
        /// </summary>
        readonly FeedbackHelper feedback = new FeedbackHelper();

        /// <summary>
        /// Init
        /// </summary>
        public Main()
            : base(PageType.Context)
        {
            // Must run first: LayoutRoot and the named application bar items used below are
            // created here from the markup.
            InitializeComponent();

            //initialize layout root
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;

            //set page content to be tab-stop container   
            IsTabStop = true;

            // Without an application bar no commands are wired and the feedback visibility is not
            // set at construction.
            if (this.TheApplicationBar != null)
            {
                var appBar = this.TheApplicationBar;

                // Directions opens with its expandable component already open and tracking off,
                // and the entry point is recorded as the application bar.
                this.DirectionsAppBarMenuItem.Command =
                    new ContextChangeCommand("/CydeNo;component/UIProcess/DirectionsPage.xaml",
                        new DirectionsNavigationMessage(NavigationMessageType.ShowAndOpenDirections, null, null, new ExpandableComponentData { IsOpen = true }) { Tracking = false },
                        false, AnalyticsService.EntryPoint.ApplicationBar);
                this.SearchAppBarIconButton.Command =
                    new ContextChangeCommand("/CydeNo;component/UIProcess/SearchPage.xaml", null, false, AnalyticsService.EntryPoint.ApplicationBar);

                this.PlacesAppBarIconButton.Command =
                    new ContextChangeCommand("/CydeNo;component/UIProcess/NearbyPage.xaml",
                        new MapNavigationMessage(NavigationMessageType.ViewMap, null) { Tracking = false }, true, AnalyticsService.EntryPoint.ApplicationBar);
                this.CollectionsAppBarIconButton.Command =
                    new ContextChangeCommand("/CydeNo;component/UIProcess/CollectionsPage.xaml",
                        new CollectionsNavigationMessage() { Tracking = false }, true, AnalyticsService.EntryPoint.ApplicationBar);

                // Runs after every command is assigned, so the bar is handed over fully
                // configured.
                HandleApplicationBar(appBar);

                feedback.SetFeedbackMenuItemVisibility(appBar, FeedbackAppBarMenuItem);
            }
        }

        /// <summary>
        /// Set only on a New navigation: true when the back stack is empty and the app was entered
        /// through the protocol. Cleared in HandlePageNavigationChanged. When true,
        /// HandleFavoriteInfoBubble does not keep an already open bubble.
        /// </summary>
        bool isAppToAppContext;

        /// <summary>
        ///     Unique tombstone id
        /// </summary>
        protected override string PageTombStoneId
        {
            // Fixed key under which this page's tombstone state is stored and looked up.
            get { return "/Main"; }
        }

        /// <summary>
        ///     Uri to the markup file
        /// </summary>
        protected override string PageUri
        {
            get { return PageUrl; }
        }

        /// <summary>
        /// Declared async void, so the awaited reverse lookup and position bubble handling delay
        /// the later steps (application bar visibility, SSO text, startup analytics) until they
        /// finish.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Clears any offset and hidden bottom margin that another page may have left on the
            // shared map control, so the map is shown unshifted here.
            var myMaps = CydeNo.Services.MapService.Current.MapControl;
            if (myMaps != null)
            {
                if (myMaps.TranslateTransform != null)
                {
                    myMaps.TranslateTransform.X = 0;
                    myMaps.TranslateTransform.Y = 0;
                }
                myMaps.HiddenMapMarginBottom = 0;
            }

            // The first-time-use message is only honoured on a New navigation, so a back
            // navigation never triggers the redirect or the zoom-in.
            var ftuMesg = NavigationMessage.Current as FTUNavigationMessage;
            Uri proceedTo = null;
            if (ftuMesg != null && e.NavigationMode == NavigationMode.New)
            {
                // we are proceeding from the FTU now
                proceedTo = ftuMesg.ProceedWithUri;
                // we are no longer in the FTU mode
                NavigationMessage.Current = null;

                if (proceedTo == null)
                {
                    // we want to play the initial zoom-in animation only if we
                    // are just continuing to the main page. In case of applink
                    // this creates a undesired delay
                    HandleFtuZoomIn();
                }
            }

            // Handle Back navigation to Main, when navigated from FTU
            if (NavigationMessage.Current == null && Storage.GetState() is DefaultMapNavigationMessage)
            {
                // Pairs with IsStateRestorable: when nothing else is pending, the stored default
                // map state becomes the current message again.
                NavigationMessage.Current = Storage.GetState() as DefaultMapNavigationMessage;
            }

            if (e != null && e.NavigationMode == NavigationMode.New)
            {
                // Example: a protocol link opened with an empty back stack gives true. Any back
                // entry, or any other entry point, gives false.
                isAppToAppContext = !NavigationService.BackStack.Any() && NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol;
            }

            base.OnNavigatedTo(e);
            //redirect if necessary
            if (proceedTo != null)
            {
                // don't adapt to the previous page
                Application.Current.RemoveCurrentPageAfterNavigation();
                // The redirect happens only after the base navigation handling, and this page is
                // removed from the history first.
                Application.Current.Navigate(proceedTo);
            }

            feedback.SetFeedbackMenuItemVisibility(this.TheApplicationBar, FeedbackAppBarMenuItem);

            // Null when the page's message is not a default map message. In that case marker
            // handling is skipped and the position bubble call receives true.
            var msg = NavigationMessage as DefaultMapNavigationMessage;

            // Compares the search result of the bubble already open on the map with the one in the
            // message. isCurrentEqualToMsg is false if either side is missing.
            var currentInfoBubbleData = CydeNo.Services.MapService.Current.MapControl != null ? CydeNo.Services.MapService.Current.MapControl.InfoBubbleData as PlaceInfoBubbleData : null;
            var msgBubble = msg != null ? msg.InfoBubbleData as PlaceInfoBubbleData : null;
            var current = currentInfoBubbleData != null ? currentInfoBubbleData.SearchResult : null;
            var currentMsg = msgBubble != null ? msgBubble.SearchResult : null;
            bool isCurrentEqualToMsg = current != null && current.Equals(currentMsg);

            // Hidden in unsupported regions and re-enabled on every arrival. The same reset runs
            // in OnAccountChanged.
            this.SSOLoginAppBarMenuItem.IsVisible = !AccountManager.AccountService.IsUnsupportedRegion;
            this.SSOLoginAppBarMenuItem.IsEnabled = true;
            
            if (e != null && e.NavigationMode == NavigationMode.New)
            {
                if (msg != null)
                {
                    var center = msg.Center;
                    // A pin is built from a reverse lookup only if all of these hold: the centre
                    // is known, there is no valid bounding box, a pin is requested, the entry is
                    // through the protocol and a map control exists. Example: a link with
                    // coordinates and no box is geocoded, but the same link with a box is not.
                    if (center != null && !center.IsUnknown && !Helper.IsLocationRectangleValid(msg.BoundingBox) && msg.ShowPin && NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol && MapService.Current.MapControl != null)
                    {
                        var thisLocationResult = await CydeNo.Services.MapService.Current.RevGeoCoderService.GetReverseLookupAsync(center);

                        if (thisLocationResult != null)
                        {
                            var thisLocation = Helper.LocationToPlace(thisLocationResult);
                            if (thisLocation != null)
                            {
                                // A title given in the message replaces the geocoded one and is
                                // flagged as overridden.
                                if (!string.IsNullOrEmpty(msg.PlaceTitle))
                                {
                                    thisLocation.Title = msg.PlaceTitle;
                                    thisLocation.HasOverridenTitle = true;
                                }

                                // Fallback title: the first formatted address line in the header
                                // format, cleaned, with its line breaks turned into spaces.
                                if (string.IsNullOrEmpty(thisLocation.Title) && thisLocation.Address != null)
                                {
                                    // formatting and then cleaning formatted address
                                    thisLocation.Title = AddressHelper.CleanupFormattedAddress(thisLocation.Address.GetFormattedAddress("PlacesHeaderAddress")[0]).Replace('\n', ' ');
                                }
                                // The geocoded place is used only when the message carried no
                                // markers. Markers already present are kept and the lookup result
                                // is dropped.
                                if (msg.Markers == null)
                                {
                                    msg.Markers = new SearchResult[] { thisLocation };
                                }
                            }
                        }
                    }

                    // Favorite flags are applied before the results are shown. The map does not
                    // zoom to the first result, and a pin opens only if the message asks for it.
                    PlacesHelper.UpdateFavoriteInfoToResults(msg.Markers, (results) =>
                    {
                        PlacesHelper.ShowSearchResultsOnMap(results, zoomToFirstSearchResult: false, onePinOpen: msg.OpenInfoBubble);
                    });
                }

                // With normal back stack handling and an existing history, Main is made the root.
                // Otherwise the initial my-position bubble state is set.
                if (AppBasePage.ApplyNormalBackStackHandling && NavigationService.BackStack.Any())
                {
                    var app = Application.Current as App;
                    if (app != null)
                    {
                        // the StartPage is the invisible page underneath the page to which we are navigating here now, so skip the invisible and to root
                        app.SetMainAsRoot();
                    }
                }
                else
                {   //to handle initial my position info bubble
                    // The bubble state flag is true when the startup setting asks for it, when
                    // there is no message, or when the message is tracking.
                    await CydeNo.Services.MapService.Current.HandleMyPositionInfobubbleInitialState(SettingsService.Current.ApplicationSettings.ShowArInfobubbleAtStartup || msg == null || msg.Tracking);
                }
            }
            else
            {
                // On a non-New navigation, an equal result from the message is written onto the
                // open bubble, so the bubble stays open with the message's instance.
                if (isCurrentEqualToMsg)
                {
                    currentInfoBubbleData.SearchResult = currentMsg;
                }
            }

            // Shown on every arrival. OnNavigatedFrom hides it again only on forward navigation.
            TheApplicationBar.IsVisible = true;
            this.HandleSsoLoginMenuItem();

            // A zero duration means no startup time is reported. The event is also sent only on a
            // New navigation and only when an analytics service exists.
            var startupDuration = App.StopStartupTimeCounter();
            if (e.NavigationMode == NavigationMode.New && startupDuration != 0 && AnalyticsService.Current != null)
            {
                // The event payload pairs the startup-time activity key with the measured
                // duration.
                var activityKeyValues = new Dictionary<object, object>() {
                    { AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.StartupTime }, {
                        AnalyticsService.HACLogParameters.AppStartupDuration, startupDuration }};

                AnalyticsService.Current.FireAnalyticsEvent(this, new AnalyticsEventArgs(activityKeyValues));
            }
        }

        /// <summary>
        /// Fire-and-forget: it stops tracking, marks that no map interaction has happened, waits
        /// one second and then runs the map's startup handling.
        /// </summary>
        async void HandleFtuZoomIn()
        {
            MapService.Current.MapControl.IsTracking = false;
            MapService.Current.MapInteractionDetected = false;
            await Task.Delay(1000);
            MapService.Current.HandleStartup();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The place details and venue pages are matched by substring on the original URI, so
            // query strings do not affect the check and the bubble stays open for them.
            if (e.IsNavigationInitiator && 
                !e.Uri.OriginalString.Contains("/CydeNo;component/UIProcess/PlaceDetailsPage.xaml") &&
                !e.Uri.OriginalString.Contains("/CydeNo;component/UIProcess/VenuePage.xaml"))
            {
                //close info bubble only when we navigate FORWARD
                //so we don't close the info bubble when we do the back navigation
                MapService.Current.CloseInfoBubble(false);
            }

            //hide the application bar only when we navigate forward
            if (e.IsNavigationInitiator)
            {
                // Balances the unconditional show in OnNavigatedTo.
                this.TheApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Function will put markers on the map.
        /// If marker's content does not contain title, 
        /// reverse geocode is performed to get proper title
        /// </summary>
        /// <param name="searchResults">Markers to be added on the map</param>
        protected async Task PutMarkersFromMessage(SearchResult[] searchResults)
        {

            // A null or empty array does nothing.
            if (searchResults != null && searchResults.Any())
            {
                // Entries are split in two. Those without an Id but with a known location are
                // reverse geocoded, and those with an Id are fetched by Id. Example: A (Id), B (no
                // Id, known location) and C (no Id, no location) give B geocoded, A fetched and C
                // dropped.
                SearchResult[] locationsToReverse = searchResults.Where(x => string.IsNullOrEmpty(x.Id) && x.Location != null && !x.Location.IsUnknown).ToArray();
                var locations = locationsToReverse.Select(x => x.Location).ToArray();

                var revGeoCoderResult = await CydeNo.Services.MapService.Current.RevGeoCoderService.GetReverseLookupAsync(locations);

                // Null lookup results are skipped. The geocoded places come first in the list and
                // the fetched details are appended after them.
                List<SearchResult> markersResults = revGeoCoderResult.Where(args => args != null).Select<RevGeoEntity, SearchResult>(args => Helper.LocationToPlace(args)).ToList();

                var cleanMarkerResults = searchResults.Where(x => !string.IsNullOrEmpty(x.Id)).ToArray();
                var locationIds = cleanMarkerResults.Select(x => x.Id).ToArray();
                markersResults.AddRange(await PlaceService.Current.GetPlacesDetailsAsync(locationIds));

                if (CydeNo.Services.MapService.Current.MapControl != null)
                {
                    // Favorite flags are updated and pins added on a background task. Each result
                    // becomes a bubble data object in the pin layer.
                    await Task.Run(() =>
                    {
                        PlacesHelper.UpdateFavoriteInfoToResults(markersResults);
                        var layer = AppLayers.PinLayer;

                        foreach (SearchResult i in markersResults)
                        {
                            // A result whose bubble data cannot be created or added is skipped
                            // without stopping the rest.
                            try
                            {
                                layer.MapObjects.Add(i.GetPlaceInfoBubbleData());
                            }
                            catch (Exception)
                            {
                                //do not insert marker which are not valid
                            }
                        }


                    });
                }
            }
        }

        /// <summary>
        /// Mirrors UnbindEvents handler for handler. Menu item handlers are attached only to items
        /// that exist, and the map control is dereferenced without a null check.
        /// </summary>
        protected override void BindEvents()
        {
            base.BindEvents();
            CydeNo.Services.MapService.Current.MapControl.ResolveCompleted += OnMapResolved;
            CydeNo.Services.MapService.Current.MapControl.LiveSight.IsVisibleChanging += OnIsLiveSightIsVisibleChanging;
            AccountManager.AccountService.AccountChanged += OnAccountChanged;

            if (ManageMapsAppBarMenuItem != null)
            {
                ManageMapsAppBarMenuItem.Click += OnManageMapsAppBarButtonClick;
            }
            if (SettingsAppBarMenuItem != null)
            {
                SettingsAppBarMenuItem.Click += OnSettingsAppBarButtonClick;
            }
            if (AboutAppBarMenuItem != null)
            {
                AboutAppBarMenuItem.Click += OnAboutAppBarButtonClick;
            }
            if (FeedbackAppBarMenuItem != null)
            {
                FeedbackAppBarMenuItem.Click += OnFeedbackAppBarButtonClick;
            }
            if (SSOLoginAppBarMenuItem != null)
            {
                SSOLoginAppBarMenuItem.Click += OnSsoLoginAppBarButtonClicked;
            }
        }

        protected void OnMapResolved(object sender, EventArgs e)
        {
            // One-shot: it detaches itself, so the update check and protocol message run only on
            // the first resolve. The removal in UnbindEvents is then harmless.
            CydeNo.Services.MapService.Current.MapControl.ResolveCompleted -= OnMapResolved;
            MapUpdateManager.Current.CheckForUpdates();

            // The unsupported protocol message is shown at most once, guarded by the handled flag,
            // and is queued on the dispatcher rather than shown inline.
            if (NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol && NokiaUriMapper.UnsupportedProtocolVersion && !NokiaUriMapper.UnsupportedProtocolVersionHandled)
            {
                NokiaUriMapper.UnsupportedProtocolVersionHandled = true;
                Deployment.Current.Dispatcher.BeginInvoke(ProtocolResolver.ShowUnsupportedVersionMessage);
            }
        }

        /// <summary>
        /// Removes exactly the handlers BindEvents added, with the same null guards on menu items.
        /// </summary>
        protected override void UnbindEvents()
        {
            base.UnbindEvents();
            CydeNo.Services.MapService.Current.MapControl.ResolveCompleted -= OnMapResolved;
            CydeNo.Services.MapService.Current.MapControl.LiveSight.IsVisibleChanging -= OnIsLiveSightIsVisibleChanging;
            AccountManager.AccountService.AccountChanged -= OnAccountChanged;

            if (ManageMapsAppBarMenuItem != null)
            {
                ManageMapsAppBarMenuItem.Click -= OnManageMapsAppBarButtonClick;
            }
            if (SettingsAppBarMenuItem != null)
            {
                SettingsAppBarMenuItem.Click -= OnSettingsAppBarButtonClick;
            }
            if (AboutAppBarMenuItem != null)
            {
                AboutAppBarMenuItem.Click -= OnAboutAppBarButtonClick;
            }
            if (FeedbackAppBarMenuItem != null)
            {
                FeedbackAppBarMenuItem.Click -= OnFeedbackAppBarButtonClick;
            }
            if (SSOLoginAppBarMenuItem != null)
            {
                SSOLoginAppBarMenuItem.Click -= OnSsoLoginAppBarButtonClicked;
            }
        }

        /// <summary>
        /// Replaces the page's message with a new default map message every time, recording whether
        /// the map sits at its default position, and always reports the state as storable.
        /// </summary>
        protected override bool IsStateStorable(NavigationEventArgs e)
        {
            // I want to return a new state everytime. Even if we are in the initial
            //state. This is a bit redundant, but we need to be able to route us
            //back to main after using apptoapp on a foreign ocntext
            NavigationMessage = new DefaultMapNavigationMessage(MapService.Current.IsDefaultPosition);

            return true;
        }

        protected override bool IsStateRestorable()
        {
            // Only a stored default map message counts as restorable, matching the type this page
            // stores.
            return Storage.GetState() is DefaultMapNavigationMessage;
        }

        protected override void HandleFavoriteInfoBubble()
        {
            // Installs a temporary close handler only when the open bubble already shows the
            // message's result and the page was not opened app-to-app.
            var msg = this.NavigationMessage as MapNavigationMessage;

            var currentInfoBubbleData = CydeNo.Services.MapService.Current.MapControl != null ? CydeNo.Services.MapService.Current.MapControl.InfoBubbleData as PlaceInfoBubbleData : null;
            var msgBubble = msg != null ? msg.InfoBubbleData as PlaceInfoBubbleData : null;
            var current = currentInfoBubbleData != null ? currentInfoBubbleData.SearchResult : null;
            var currentMsg = msgBubble != null ? msgBubble.SearchResult : null;

            // if we are navigating towards an (already) open info bubble from main then just keep the open state
            if (current != null && current.Equals(currentMsg) && !isAppToAppContext)
            {
                // Any previous temporary handler is detached first, so at most one is attached at
                // a time.
                if (ClosedBubbleHandler != null)
                {
                    CydeNo.Services.MapService.Current.MapControl.InfoBubbleOpenStateChanged -= ClosedBubbleHandler;
                }
                // we need this temporary handler to take care of updating the right infobubble if the user closes it while we are async waiting for the action to complete
                ClosedBubbleHandler = (sender, args) =>
                {
                    // Only a close reacts. The handler detaches and clears itself, so it runs
                    // once.
                    if (args.Action == InfoBubbleStatusEventArgs.Status.Closed)
                    {
                        CydeNo.Services.MapService.Current.MapControl.InfoBubbleOpenStateChanged -= ClosedBubbleHandler;
                        ClosedBubbleHandler = null;
                        // Acts only for the message's bubble. It removes the bubble from the pin
                        // layer if present. Otherwise the bubble was favorited and the pin layer
                        // is resynced with the favorites layer.
                        if (args.MapObject.Equals(msgBubble))
                        {
                            if (AppLayers.PinLayer.MapObjects.Contains(args.MapObject))
                            {
                                AppLayers.PinLayer.MapObjects.Remove(args.MapObject);
                            }
                            else
                            {
                                // the user closed the infobubble while it was favorited. We need to make sure it is removed from the map.
                                AppLayers.SyncLayers(AppLayers.FavoritesLayer, AppLayers.PinLayer);
                            }
                        }
                    }
                };
                CydeNo.Services.MapService.Current.MapControl.InfoBubbleOpenStateChanged += ClosedBubbleHandler;
            }
        }
        protected override void HandlePageNavigationChanged(bool backStackWillBeCleared)
        {
            // The app-to-app flag is reset and search results are cleared, closing the bubble,
            // before the base handling runs.
            isAppToAppContext = false;
            PlacesHelper.ClearSearchResults(closeBubble: true);
            base.HandlePageNavigationChanged(backStackWillBeCleared);
        }

        void OnAboutAppBarButtonClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/AboutPage.xaml", UriKind.RelativeOrAbsolute));
        }

        void OnSettingsAppBarButtonClick(object sender, EventArgs e)
        {
            // Opens the settings page with an extra query parameter appended.
            NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/SettingsPage.xaml" + "?i=1", UriKind.RelativeOrAbsolute));
        }

        void OnManageMapsAppBarButtonClick(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/ManageMapsPage.xaml", UriKind.RelativeOrAbsolute));
        }

        void OnFeedbackAppBarButtonClick(object sender, EventArgs e)
        {
            // Hands the navigation service to the feedback helper, which shows its component.
            feedback.ShowNPSComponent(NavigationService);
        }

        /// <summary>
        /// The menu text is refreshed first. If nobody is signed in, the user is sent to the
        /// account settings page. Otherwise sign-out is attempted, any exception is swallowed, and
        /// the text is updated again by OnAccountChanged.
        /// </summary>
        private async void OnSsoLoginAppBarButtonClicked(Object sender, EventArgs e)
        {
            HandleSsoLoginMenuItem();

            bool signedIn = AccountManager.AccountService.SignedInAccount != null;

            if (!signedIn)
            {
                AccountManager.NavigateToPage(AccountPages.SettingsPage, NavigationService);
                return;
            }

            try
            {
                await AccountManager.AccountService.SignOutAsync(System.Threading.CancellationToken.None);
            }
            catch (Exception)
            {
                // this might fail in rare cases...
            }
        }

        void OnAccountChanged(object sender, IAccount e)
        {
            // The menu item and visual state are updated through the UI dispatcher, with
            // visibility and enabled state reset as on arrival.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.SSOLoginAppBarMenuItem.IsVisible = !AccountManager.AccountService.IsUnsupportedRegion;
                this.SSOLoginAppBarMenuItem.IsEnabled = true;
                this.HandleSsoLoginMenuItem();

                VisualStateManager.GoToState(this, "Normal", true);
            });
        }

        /// <summary>
        /// Hiding LiveSight is let through unchanged. Showing it is cancelled and replaced by
        /// navigation to the nearby page, which starts in AR map mode with an around-me request. A
        /// null argument also navigates.
        /// </summary>
        private void OnIsLiveSightIsVisibleChanging(object sender, LiveSightIsVisibleEventArgs e)
        {
            if (e != null && !e.IsVisible)
            {
                return;
            }
            if (e != null)
            {
                e.Cancel = true;
            }


            NavigationMessage.Current = new PlacesNavigationMessage(null, null)
            {
                ArData = new ArData()
                {
                    StartInArMapMode = true,
                    UseAroundMeRequest = true,
                }
            };
            this.NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/NearbyPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Returns without action when the bar or item is missing. Otherwise the text is set to
        /// sign out or sign in, through the dispatcher, from the current signed-in account.
        /// </summary>
        void HandleSsoLoginMenuItem()
        {
            if (this.TheApplicationBar == null || SSOLoginAppBarMenuItem == null)
            {
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                SSOLoginAppBarMenuItem.Text = AccountManager.AccountService.SignedInAccount != null ?
                LocalizedResourceStrings.MENU_ITEM_SIGNOUT : LocalizedResourceStrings.MENU_ITEM_SIGNIN;
            });
        }
    }
}
