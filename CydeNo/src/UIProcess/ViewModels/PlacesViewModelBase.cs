/*
 * Drives a drawer panel that lists place search results. It keeps the current and previous result
 * arrays, the selected index and the handle of a pending place request. Subscriptions go through
 * weak listeners so the services do not keep the view model alive. BindEvents must be called to
 * start receiving location, activation and favourite events, and UnbindEvents to stop. Location
 * events feed UpdateDistances, which refreshes distances in the list, the ad list teaser and an
 * ads info bubble. Favourite events copy favourite data into matching results.
 */
using Microsoft.Phone.Shell;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.Helper;
using CydeNo.UIProcess.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace CydeNo.UIProcess.ViewModels {
    /// <summary>
    /// ViewModel component used for the drawer panel in the info drawer, showing a list of places.
    /// </summary>
    public abstract class PlacesViewModelBase : ListViewModelBase, IPlacesViewModel {
        #region Privates

        /// <summary>
        /// Each listener wraps this instance and forwards to a private handler. The same listener
        /// object is both attached and detached, so -= finds the exact delegate that += added.
        /// </summary>
        private readonly WeakEventListener<PlacesViewModelBase, object, LocationStatus> locationStatusChangedListener;
        private readonly WeakEventListener<PlacesViewModelBase, object, LocationChangedEventArgs> locationUpdatedListener;
        private readonly WeakEventListener<PlacesViewModelBase, object, ScbeResultArgs> favouriteChangedListener;
        private readonly WeakEventListener<PlacesViewModelBase, object, ActivatedEventArgs> applicationActivatedListener;

        /// <summary> PlaceSearchresults. </summary>
        private SearchResult[] results;
        /// <summary>
        /// Stays null unless a derived class sets it. While it is null, ShowListTeaser returns
        /// false without showing anything.
        /// </summary>
        private ListTeaserContext listTeaserContext = null;
        private bool showItemDistance = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CydeNo.UIProcess.ViewModels.PlacesViewModelBase"/> class.
        /// </summary>
        protected PlacesViewModelBase() {
            this.locationStatusChangedListener = new WeakEventListener<PlacesViewModelBase, object, LocationStatus>(this) {
                OnEventAction = (i, s, e) => { i.OnLocationServiceStatusChanged(e); }
            };
            this.locationUpdatedListener = new WeakEventListener<PlacesViewModelBase, object, OneWorld.LocationChangedEventArgs>(this) {
                OnEventAction = (i, s, e) => { i.OnLocationServicePeriodicLocationUpdated(); }
            };
            this.favouriteChangedListener = new WeakEventListener<PlacesViewModelBase, object, Services.ScbeResultArgs>(this) {
                OnEventAction = (i, s, e) => { i.OnFavoriteChanged(s, e); }
            };
            this.applicationActivatedListener = new WeakEventListener<PlacesViewModelBase, object, Microsoft.Phone.Shell.ActivatedEventArgs>(this) {
                OnEventAction = (i, s, e) => { i.OnApplicationActivated(); }
            };
            // Sets -1 to mean no selection, the same value SelectResult uses when nothing is
            // found.
            SelectedResultIndex = -1;
        }

        #endregion Privates

        #region Properties

        public bool HasPlacesResults {
            get {
                return PlacesResults != null && PlacesResults.Any();
            }
        }

        public int SelectedResultIndex { get; internal set; }

        public virtual SearchResult[] PlacesResults {
            get {
                return this.results;
            }
            set {
                this.results = value;
                // Refreshes favourite info on the new array before listeners are notified, so
                // bindings see up-to-date favourite data.
                this.results.UpdateFavoriteInfoToResults(null);
                // Distances are shown only while the location source is tracking. This is
                // re-evaluated on every assignment.
                this.ShowItemDistance = Services.MapService.Current.MapControl.LocationSource.Status == LocationStatus.Tracking;
                this.OnPropertyChanged("PlacesResults");
                // Also raises IsMapDimmed so bound views re-read it after the results change.
                this.OnPropertyChanged(PlacesViewModelBase.IsMapDimmedPropertyName);
            }
        }

        public bool HasPreviousResults {
            get {
                return PreviousResults != null && PreviousResults.Any();
            }
        }

        public int PreviousSelectedResultIndex { get; internal set; }

        public SearchResult[] PreviousResults { get; set; }

        /// <summary>
        /// Guid.Empty means no request is outstanding, and CancelPlacesRequest relies on that.
        /// </summary>
        public Guid PlacesRequestHandle { get; protected set; }

        public UIComponents.Helper.CommunicationFailure CommunicationFailure { get; protected set; }

        /// <summary> Gets the navigate to place command. </summary>
        public virtual ICommand NavigateToPlace {
            get {
                return new UIProcess.Commands.NavigateToPlaceCommand(Services.Analytics.AnalyticsService.ActionContext.list, null, true, true);
            }
        }

        public Visibility AdListTeaserVisibility {
            get {
                return this.adListTeaserVisibility;
            }
            set {
                this.adListTeaserVisibility = value;
                this.OnCurrentPropertyChanged("AdListTeaserVisibility");
            }
        }

        public UIComponents.Ads.ListTeaserContext ListTeaserContext {
            get {
                return this.listTeaserContext;
            }
            protected set {
                this.listTeaserContext = value;
                this.OnCurrentPropertyChanged("ListTeaserContext");
            }
        }

        public virtual bool ShowItemDistance {
            get { return this.showItemDistance; }
            protected set {
                this.showItemDistance = value;
                this.OnCurrentPropertyChanged("ShowItemDistance");
            }
        }

        #endregion Properties

        private Visibility adListTeaserVisibility = Visibility.Collapsed;

        public void SelectResult(SearchResult sr) {
            // Array.IndexOf returns -1 when the result is not in the array. A null argument or
            // null results also give -1.
            this.SelectedResultIndex = (sr != null && this.PlacesResults != null) ? Array.IndexOf(this.PlacesResults, sr) : -1;
        }

        public virtual void CancelPlacesRequest() {
            // Skips the call when nothing is pending. Resetting the handle afterwards makes a
            // second call a no-op.
            if (this.PlacesRequestHandle == Guid.Empty)
                return;

            Services.PlaceService.Current.CancelRequest(this.PlacesRequestHandle);
            this.PlacesRequestHandle = Guid.Empty;
        }

        #region Protected methods

        protected virtual void BindEvents() {
            // Unbinding first keeps repeated BindEvents calls from attaching the same handler
            // twice.
            this.UnbindEvents();
            Microsoft.Phone.Shell.PhoneApplicationService.Current.Activated += this.applicationActivatedListener.OnEvent;
            Services.MapService.Current.MapControl.LocationSource.StatusChanged += this.locationStatusChangedListener.OnEvent;
            Services.MapsLocationWatcher.Current.PeriodicLocationUpdated += this.locationUpdatedListener.OnEvent;

            // Without a current ScbeService, favourite events are never subscribed, while location
            // and activation events still are.
            if (Services.ScbeService.Current == null)
                return;

            Services.ScbeService.Current.FavoriteAdded += this.favouriteChangedListener.OnEvent;
            Services.ScbeService.Current.FavoriteRemoved += this.favouriteChangedListener.OnEvent;
            Services.ScbeService.Current.FavoriteRenamed += this.favouriteChangedListener.OnEvent;
        }

        protected virtual void UnbindEvents() {
            Microsoft.Phone.Shell.PhoneApplicationService.Current.Activated -= this.applicationActivatedListener.OnEvent;
            Services.MapService.Current.MapControl.LocationSource.StatusChanged -= this.locationStatusChangedListener.OnEvent;
            Services.MapsLocationWatcher.Current.PeriodicLocationUpdated -= this.locationUpdatedListener.OnEvent;

            if (Services.ScbeService.Current == null)
                return;

            Services.ScbeService.Current.FavoriteAdded -= this.favouriteChangedListener.OnEvent;
            Services.ScbeService.Current.FavoriteRemoved -= this.favouriteChangedListener.OnEvent;
            Services.ScbeService.Current.FavoriteRenamed -= this.favouriteChangedListener.OnEvent;
        }

        /// <summary> Shows the list teaser. </summary>
        protected async Task<bool> ShowListTeaser(TeaserOfferResponse advertisment, AdService adService, bool isRestoring = false) {
            if (advertisment == null)
                return false;

            TeaserPlacementData tData = TeaserPlacementData.Create(advertisment.Placement);

            // A list teaser arriving while the component is open, outside a restore, removes the
            // ad and hides the teaser instead of showing it.
            if (tData.Spot == TeaserSpotType.List && this.ExpandableComponent.IsOpen == true && isRestoring == false) {
                adService.RemoveAd();

                this.AdListTeaserVisibility = Visibility.Collapsed;
                return false;
            }

            if (tData.Spot != TeaserSpotType.List)
                return false;

            // The icon is awaited, so the visibility change happens after the image is loaded.
            BitmapSource bitmap = await adService.GetListIcon(advertisment);
            if (bitmap != null && this.ListTeaserContext != null) {
                this.ListTeaserContext.Update(advertisment, bitmap);
                this.AdListTeaserVisibility = Visibility.Visible;
                return true;
            }

            return false;
        }

        protected virtual void OnFavoriteChanged(object sender, Services.ScbeResultArgs e) {
            // Ignores failed operations and payloads that are not a SearchResult.
            if (e.Failed || !(e.Data is SearchResult))
                return;

            SearchResult d = e.Data as SearchResult;

            // Loops to the longer of the two arrays and bounds-checks each one. For example, with
            // 3 current and 5 previous results the loop runs 5 times, and indexes 3 and 4 only
            // touch the previous array.
            int maxLength = Math.Max(this.HasPlacesResults ? PlacesResults.Length : 0,
                this.HasPreviousResults ? this.PreviousResults.Length : 0);
            for (int i = 0; i < maxLength; i++) {
                // Matching uses SearchResult.Equals, and only the favourite id and title are
                // copied.
                if (this.PlacesResults != null && i < this.PlacesResults.Length && this.PlacesResults[i].Equals(d)) {
                    this.PlacesResults[i].FavoriteId = d.FavoriteId;
                    this.PlacesResults[i].FavoriteTitle = d.FavoriteTitle;
                }

                if (this.PreviousResults != null && i < this.PreviousResults.Length && this.PreviousResults[i].Equals(d)) {
                    this.PreviousResults[i].FavoriteId = d.FavoriteId;
                    this.PreviousResults[i].FavoriteTitle = d.FavoriteTitle;
                }
            }
        }

        protected virtual void UpdateDistances() {
            this.ShowItemDistance = Services.MapService.Current.MapControl.LocationSource.Status == LocationStatus.Tracking;

            if (this.HasPlacesResults) {
                // The results are wrapped with ToObservable before distance values are recomputed.
                this.PlacesResults.ToObservable().UpdateDistanceValues(null);
            }

            if (this.ListTeaserContext != null)
                this.ListTeaserContext.UpdateDistance();

            // Only an ads info bubble gets its distance refreshed. The map service and map control
            // are null-checked here first.
            if (Services.MapService.Current != null && Services.MapService.Current.MapControl != null &&
                Services.MapService.Current.MapControl.InfoBubbleData is UIComponents.InfoBubble.Data.AdsInfoBubbleData) {

                UIComponents.InfoBubble.Data.AdsInfoBubbleData ad = Services.MapService.Current.MapControl.InfoBubbleData as UIComponents.InfoBubble.Data.AdsInfoBubbleData;

                // The distance is cast to int, which truncates any fractional part.
                ad.Distance = (int)Services.MapService.Current.MapControl.LocationSource.Location.GetDistanceTo(ad.Location);
            }
        }

        #endregion Protected methods

        #region Private methods

        private void OnLocationServiceStatusChanged(LocationStatus e) {
            // Only transitions to Tracking or Disabled trigger a refresh, which turns distance
            // display on or off through UpdateDistances.
            if (e != LocationStatus.Tracking && e != LocationStatus.Disabled)
                return;

            this.UpdateDistances();
        }

        private void OnLocationServicePeriodicLocationUpdated() {
            // Periodic updates recompute distances only while tracking, because distances are
            // hidden otherwise.
            if (Services.MapService.Current.MapControl.LocationSource.Status == LocationStatus.Tracking) {
                this.UpdateDistances();
            }
        }

        private void OnApplicationActivated() {
            // On reactivation, a refresh runs only if location is disabled, so that
            // ShowItemDistance is set back to false.
            if (Services.MapService.Current.MapControl.LocationSource.Status == LocationStatus.Disabled) {
                this.UpdateDistances();
            }
        }

        #endregion Private methods
    }
}
