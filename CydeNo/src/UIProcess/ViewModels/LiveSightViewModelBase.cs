/*
 * Drives the augmented-reality place view on a shared map. A state machine keyed on
 * CurrentLiveSightView moves from a positioning check, to centering the map, to loading nearby
 * places, to the camera-based LiveSight view, and back to the plain map. Each assignment to
 * CurrentLiveSightView runs HandleCurrentLiveSightView, and the per-view handlers and the
 * LiveSight, location-source and map event handlers often assign the next view, so one call can
 * chain several steps. In AR map mode, arResults keeps only the base PlacesResults within 6000 m
 * of ArLocation, and those places get AR icons on the shared pin layer. StartLiveSight opens a
 * session; StopLiveSight, StopArMode or a no-results timeout closes it through
 * StoppingLiveSightView and None, where HandleNoneView tears down state and runs any queued stop
 * actions.
 */
using MapControl = CydeNo.UIComponents.MapControl;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Maps.Controls;
using CydeNo;
using CydeNo.i18n;
using CydeNo.OneWorld;
using CydeNo.OneWorld.ImageService.Transforms;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.MapEngines;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIProcess.Commands;

namespace CydeNo.UIProcess.ViewModels
{
    /// <summary>
    /// Derived classes supply places by overriding RequestLiveSightPlaces and CancelPlacesHandling.
    /// The four static fallback icon arrays are shared by every instance and built lazily the first
    /// time a marker of that favorite kind needs them.
    /// </summary>
    internal abstract class LiveSightViewModelBase : PlacesViewModelBase, IArViewModel
    {
        #region Constants

        /// <summary>
        /// View Model property CurrentLiveSightView 
        /// </summary>
        public const string CurrentLiveSightViewPropertyName = "CurrentLiveSightView";

        /// <summary>
        /// The no results text visibility property name
        /// </summary>
        protected const string IsNoResultsTextVisiblePropertyName = "IsNoResultsTextVisible";

        /// <summary>
        /// Radius for displaying markers on AR map and on live sight (meters).
        /// </summary>
        private const uint NearbyArRadius = 6000;
        /// <summary>
        /// Result feedback timeout in seconds
        /// </summary>
        private const double NoResultsTimeout = 2;

        #endregion

        #region Members

        /// <summary>
        /// NavigateToPlaceCommand instance for this object.
        /// </summary>
        private readonly NavigateToPlaceCommand command =
            new NavigateToPlaceCommand(AnalyticsService.ActionContext.ar);

        /// <summary>
        /// The live sight stopped events.  This is a collection of functions that are subscribed to when live sight is accessed from this object.
        /// </summary>
        private readonly List<Action> liveSightStoppedActions = new List<Action>();

        /// <summary>
        /// Fallback icon as a file reference.
        /// </summary>
        private static byte[] fallbackMapIconBitmap;
        /// <summary>
        /// Fallback favorite icon as a file reference.
        /// </summary>
        private static byte[] fallbackMapFavIconBitmap;
        /// <summary>
        /// Fallback ArView marker icon.
        /// </summary>
        private static byte[] fallbackArViewIconBitmap;
        /// <summary>
        /// Fallback ArView favorite marker icon.
        /// </summary>
        private static byte[] fallbackArViewFavIconBitmap;

        /// <summary>
        /// Determines if it is currently in AR map mode
        /// </summary>
        private bool inArMapMode;

        /// <summary>
        /// Determines if dimmer has to be surpressed.
        /// </summary>
        private bool suppressDimmer;

        /// <summary>
        /// If true the text is displayed
        /// </summary>
        private bool showNoResultsText;

        /// <summary>
        /// If true, LiveSight is started.
        /// </summary>
        private bool isLiveSightStarted;

        /// <summary>
        /// If true AR message (warning/error) is visible
        /// </summary>
        private bool isArMessageVisible;

        /// <summary>
        /// The sensors debug text
        /// </summary>
        private string sensorsDebugText;

        /// <summary>
        /// The current live sight view
        /// </summary>
        private ArView currentLiveSightView;

        /// <summary>
        /// The previous live sight view
        /// </summary>
        private ArView previousLiveSightView;

        /// <summary>
        /// Holds all places displayed on AR view and map markers in the proximity of 6000m.
        /// </summary>
        private SearchResult[] arResults;

        /// <summary>
        /// timer with timeout to determine if GPS has a problem getting a fix
        /// </summary>
        private DispatcherTimer gpsTimeoutTimer;

        /// <summary>
        /// Countdown started by HandleNoResultsView with a NoResultsTimeout interval of 2 s. While
        /// it is non-null, further no-results handling is skipped; ReleaseNoResultsTimer detaches
        /// and clears it so the next no-results state can start a fresh one.
        /// </summary>
        private DispatcherTimer noResultsTimer;

        /// <summary>
        /// Drag overlay cache.
        /// </summary>
        private Overlay dragOverlay;

        /// <summary>
        /// The subscribed marker.  Events are subscribed on this object.
        /// </summary>
        private IMarker liveSightMarker;

        /// <summary>
        /// If true, markers need updating.
        /// </summary>
        private bool arMarkersNeedUpdate;

        /// <summary>
        /// If true, live sight is disabled
        /// </summary>
        private bool isLiveSightDisabled;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Takes the map and its LiveSight from MapService.Current, so every instance acts on the
        /// same shared objects. The filter assignment at the end replaces whatever filter was set
        /// before, so ArResultFilter decides which markers appear in the camera view.
        /// </summary>
        protected LiveSightViewModelBase()
        {
            this.MapControl = MapService.Current.MapControl;
            var ls = this.LiveSight = this.MapControl.LiveSight;

            // Binds the map dimmer to IsMapDimmed right away; if a binding is already present,
            // nothing changes.
            this.AddMapDimmerBinding();

            // These four subscriptions are removed in Dispose and StopLiveSightMonitoring and
            // re-added by StartLiveSightMonitoring, which removes them first so they are never
            // doubled.
            ls.IsVisibleChanging += this.OnIsLiveSightIsVisibleChanging;
            ls.IsVisibleChanged += this.OnIsLiveSightIsVisibleChanged;
            ls.SensorStatusChanged += this.OnLiveSightSensorStatusChanged;
            ls.ViewChanged += this.OnLiveSightViewChanged;

            // Create and set filter for live sight
            this.MapControl.LiveSight.Filter = this.ArResultFilter;
        }

        #endregion

        #region Properties

        /// <summary>
        /// If true, on-map pins will be underlayed by a dimming overlay. Otherwise, the items are presented without dimming.
        /// </summary>
        public override bool IsMapDimmed
        {
            get
            {
                // SuppressDimmer overrides every view. Otherwise the map dims during the check and
                // loading views, in LiveSightPlacesView, and when LiveSight is visible with no
                // view set. For example, CameraCheckView with SuppressDimmer false gives true,
                // while LiveSightView gives false.
                return !this.SuppressDimmer &&
                       (this.CurrentLiveSightView == ArView.PrePositioningCheckView ||
                        this.CurrentLiveSightView == ArView.CenterPositionView ||
                        this.CurrentLiveSightView == ArView.LiveSightPlacesView ||
                        this.CurrentLiveSightView == ArView.CompassCalibrationView ||
                        this.CurrentLiveSightView == ArView.PositioningCheckView ||
                        this.CurrentLiveSightView == ArView.CameraCheckView ||
                        (this.IsLiveSightVisible && this.CurrentLiveSightView == ArView.None));
            }
        }

        /// <summary>
        /// Flag to sets/get the IsExpandable property on the current business unit.
        /// </summary>
        public override bool IsExpandable
        {
            get
            {
                // Expansion is blocked while an AR overlay message is shown and in every check or
                // loading view. PositioningCheckView blocks only before LiveSight has started, and
                // the None view blocks only in AR map mode. For example, AR map mode with view
                // None gives false, but view None outside AR map mode with no message gives true.
                return !this.IsArMessageVisible &&
                    this.CurrentLiveSightView != ArView.PrePositioningCheckView &&
                    (this.IsLiveSightStarted || this.CurrentLiveSightView != ArView.PositioningCheckView) &&
                    this.CurrentLiveSightView != ArView.NoResultsView &&
                    this.CurrentLiveSightView != ArView.LiveSightPlacesView &&
                    this.CurrentLiveSightView != ArView.CameraCheckView &&
                    this.CurrentLiveSightView != ArView.CenterPositionView &&
                    (!this.InArMapMode || this.CurrentLiveSightView != ArView.None);
            }
            // Assignments are ignored because the getter derives the value; bindings learn of
            // changes from the OnPropertyChanged("IsExpandable") calls made where its inputs
            // change.
            set { }
        }

        /// <summary>
        /// Gets or sets the expandable component and keeps the overlay content subscription in sync with it.
        /// </summary>
        public override ExpandableComponent ExpandableComponent
        {
            get
            {
                return base.ExpandableComponent;
            }
            set
            {
                // Set the ExpandableComponent on the viewmodel
                base.ExpandableComponent = value;

                // Unsubscribe from overlay manager
                var overlayManager = this.MapControl.OverlayPresenter;
                if (overlayManager != null)
                {
                    // Removing before adding keeps at most one ContentChanging subscription even
                    // when the same component is assigned repeatedly; a null value leaves the
                    // handler detached. With a null OverlayPresenter nothing is subscribed.
                    overlayManager.ContentChanging -= this.OnOverlayManagerContentChanging;

                    if (value != null)
                    {
                        overlayManager.ContentChanging += this.OnOverlayManagerContentChanging;
                    }
                }
            }
        }

        /// <summary>
        /// When set, ExpandableComponent slide layer is visible
        /// </summary>
        public override bool IsExpandableComponentOpen
        {
            get
            {
                return base.IsExpandableComponentOpen;
            }
            set
            {
                base.IsExpandableComponentOpen = value;

                // set LiveSight.IsContentVisible when slide open/closed animation is done, as image goes black if set before animation
                if (this.IsLiveSightStarted &&
                    this.CurrentLiveSightView != ArView.StoppingLiveSightView)
                {
                    // Skipping this during StoppingLiveSightView keeps the IsContentVisible = true
                    // set by HandleStoppingLiveSightView. In a running session an open panel hides
                    // the camera content and a closed one shows it.
                    this.LiveSight.IsContentVisible = !this.IsExpandableComponentOpen;
                }
            }
        }

        /// <summary>
        /// Flag to determine whether we are in AR map mode.
        /// </summary>
        public virtual bool InArMapMode
        {
            get
            {
                return this.inArMapMode;
            }
            protected set
            {
                // The equality check keeps repeated assignments from resetting suppressDimmer and
                // re-raising every notification below.
                if (this.inArMapMode == value)
                {
                    return;
                }

                this.inArMapMode = value;
                
                ////Reset surpress dimmer when inArMapMode is set
                this.suppressDimmer = false;
                // The backing field is written just above, so no IsMapDimmed notification fires
                // yet. AddMapDimmerBinding then restores the dimmer binding that HandleNoneView
                // removes, and does nothing if that binding is still in place.
                this.AddMapDimmerBinding();
                
                this.OnCurrentPropertyChanged("InArMapMode");
                // LockMap and IgnoreTimeFormatting both return InArMapMode, so their bindings must
                // be told whenever it flips.
                this.OnPropertyChanged("LockMap");
                this.OnPropertyChanged("IgnoreTimeFormatting");

                this.OnPropertyChanged("IsExpandable");

                if (this.inArMapMode)
                {
                    this.OnPropertyChanged("PlacesResults");                    
                    // Raising PlacesResults lets bindings read the AR-filtered list. Dimming is
                    // then suppressed exactly when arResults holds at least one place.
                    this.SuppressDimmer = this.HasArResults;
                }
            }
        }

        /// <summary>
        /// True if current position is centered followed by a zoom animation
        /// </summary>
        public bool IsCurrentPositionCentered { get; set; }

        /// <summary>
        /// when true, LiveSight is starting or is visible; false, otherwise.
        /// </summary>
        public bool IsLiveSightStarted
        {
            get
            {
                return this.isLiveSightStarted;
            }
            set
            {
                if (this.isLiveSightStarted == value)
                {
                    return;
                }

                this.isLiveSightStarted = value;
                this.OnPropertyChanged(IsMapDimmedPropertyName);
                // Camera content is hidden only when a session has started and the panel is open.
                // Started with an open panel gives IsContentVisible false; any other combination
                // gives true.
                this.LiveSight.IsContentVisible = !(this.IsLiveSightStarted && this.IsExpandableComponentOpen);
            }
        }

        /// <summary>
        /// Gets if live sight is visible or not.
        /// </summary>
        public bool IsLiveSightVisible
        {
            get { return this.LiveSight.IsVisible; }
        }

        /// <summary>
        /// Current AR view
        /// </summary>
        public ArView CurrentLiveSightView
        {
            get
            {
                return this.currentLiveSightView;
            }

            protected set
            {
                // Because equal assignments return here, re-entering a view never re-runs its
                // handler; HandlePlacesLoadingFinished calls HandleNoResultsView directly for that
                // reason.
                if (this.currentLiveSightView == value)
                {
                    return;
                }

                // previousLiveSightView keeps the view being left and is exposed to subclasses
                // through PreviousLiveSightView.
                this.previousLiveSightView = this.currentLiveSightView;
                this.currentLiveSightView = value;

                // NOTE: CurrentLiveSightView property must be set before handling new view because some previous
                // properties are based on this.
                this.HandleCurrentLiveSightView();

                // Handlers may assign the property again, so one assignment can chain, for example
                // PrePositioningCheckView to CenterPositionView to LiveSightPlacesView. Each
                // nested level raises its notifications before the outer level raises these.
                this.OnPropertyChanged(IsMapDimmedPropertyName);
                this.OnPropertyChanged("IsExpandable");
                this.OnPropertyChanged("LoadingText");
                this.OnPropertyChanged("ErrorStateVisibility");

                this.OnCurrentPropertyChanged(CurrentLiveSightViewPropertyName);
            }
        }
        
        /// <summary>
        /// Returns if the map should be in locked mode. 
        /// </summary>
        public virtual bool LockMap
        {
            get
            {
                return this.InArMapMode;
            }
        }

        /// <summary>
        /// Gets the ApplicationBarVisibility
        /// </summary>
        public virtual bool ShowApplicationBar
        {
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Gets the LoadingText bound to ExpandableComponent Header.
        /// </summary>
        public virtual string LoadingText
        {
            get
            {
                // Starts from a mode-based default and lets the view override it. Example: in AR
                // map mode, with LiveSight not started and view CameraCheckView, the text is
                // LIVESIGHT_GENERIC_HEADER_LOADING_TEXT when the position is not centered, and
                // stays LIVESIGHT_LOADING_CAPTION when it is.
                var result = !this.InArMapMode ? string.Empty :
                             this.IsLiveSightStarted ? LocalizedResourceStrings.LIVESIGHT_HEADER_RESUMING :
                             LocalizedResourceStrings.LIVESIGHT_LOADING_CAPTION;

                // ArView data provider states
                switch (this.CurrentLiveSightView)
                {
                    case ArView.PrePositioningCheckView:
                    case ArView.PositioningCheckView:
                        result = LocalizedResourceStrings.LIVESIGHT_SEARCHING_MYPOSITION;
                        break;
                    case ArView.CompassCalibrationView:
                    case ArView.CameraCheckView:
                        if (!this.IsCurrentPositionCentered)
                        {
                            result = LocalizedResourceStrings.LIVESIGHT_GENERIC_HEADER_LOADING_TEXT;
                        }
                        break;
                    case ArView.ResumingLiveSightView:
                        result = LocalizedResourceStrings.LIVESIGHT_HEADER_RESUMING;
                        break;
                    case ArView.StoppingLiveSightView:
                        result = string.Empty;
                        break;
                    default: break; // Don't do anything
                }
                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [show no results text].
        /// </summary>
        public virtual bool IsNoResultsTextVisible
        {
            get
            {
                return this.showNoResultsText;
            }

            // Notifies on every assignment, even when the value is unchanged.
            protected set
            {
                this.showNoResultsText = value;

                this.OnPropertyChanged(IsNoResultsTextVisiblePropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to apply formatting to time values rendered in the Ui. When True, no formatting will be applied.
        /// </summary>
        public virtual bool IgnoreTimeFormatting
        {
            get
            {
                return this.InArMapMode;
            }
        }

        /// <summary>
        /// Gets or sets the searched places shown as AR results on map
        /// </summary>
        public virtual SearchResult[] ArResults
        {
            get
            {
                return this.arResults;
            }

            set
            {
                // A null or empty list clears the AR results and notifies in any mode.
                if (value == null || value.Length == 0)
                {
                    this.arResults = null;
                    this.OnPropertyChanged("ArResults");
                    return;
                }

                // A non-empty list is kept only in AR map mode, filtered to places within
                // NearbyArRadius of ArLocation; outside AR map mode the field and bindings are
                // left untouched. Example: places at 1 km, 5 km and 8 km leave the first two in
                // arResults.
                if (this.InArMapMode)
                {
                    this.UpdateArResultsWithinRange(value);
                }

                // Markers are synced only after arResults is updated, because SetArMarkerImages
                // skips places not found in it.
                if (this.InArMapMode)
                {
                    this.ShowLiveSightMarkers();
                    this.OnPropertyChanged("ArResults");
                }
            }
        }

        /// <summary>
        /// Gets the BaseResults property.
        /// </summary>
        public virtual SearchResult[] BaseResults
        {
            // Exposes the unfiltered base list, which the PlacesResults override hides in AR map
            // mode.
            get
            {
                return base.PlacesResults;
            }
        }

        /// <summary>
        /// Gets or sets the PlacesResults property.  This is overridden to provide additional functionality during LiveSight mode.
        /// </summary>
        public override SearchResult[] PlacesResults
        {
            get
            {
                // Outside AR map mode this is the plain base list.
                if (!this.InArMapMode)
                {
                    return base.PlacesResults;
                }

                if (base.PlacesResults != null)
                {
                    // arResults is filled lazily, only while it is null, so a list already
                    // filtered by the setter is reused as is.
                    if (this.ArResults == null)
                    {
                        // Filtering needs a real position, so it waits for an available location
                        // fix or for playback mode; distances are refreshed from ArLocation first.
                        // Without either, the getter returns null in AR map mode.
                        if (this.MapControl.LocationSource.Status == LocationStatus.Available ||
                            this.IsArInPlaybackMode)
                        {
                            PlacesHelper.UpdateDistanceValues(base.PlacesResults.ToObservable(), this.ArLocation);

                            this.UpdateArResultsWithinRange(base.PlacesResults);
                        }
                    }
                }

                return this.ArResults;
            }

            set
            {
                // The base keeps the full list while the ArResults setter derives the filtered one
                // from the same value.
                base.PlacesResults = value;
                this.ArResults = value;

                // A non-null list with no place in range switches to NoResultsView unless
                // LiveSight is suspended. For example, five places all beyond 6000 m, or an empty
                // array, trigger it; a null list does not.
                if (this.InArMapMode && value != null && !this.HasArResults && !this.LiveSight.IsSuspended)
                {
                    this.CurrentLiveSightView = ArView.NoResultsView;
                }

                this.OnPropertyChanged("PlacesResults");
            }
        }

        /// <summary>
        /// Gets or sets the sensors debug text
        /// </summary>
        public string DebugSensorsText
        {
            get
            {
                return this.sensorsDebugText;
            }
            set
            {
                this.sensorsDebugText = value;
                this.OnPropertyChanged("DebugSensorsText");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ar is in play back mode
        /// </summary>
        public bool IsArInPlaybackMode { get; set; }

        /// <summary>
        /// Gets or sets the current location in playback mode
        /// </summary>
        public GeoCoordinate ArPlaybackLocation { get; set; }

        /// <summary>
        /// Gets the current AR location 
        /// </summary>
        public GeoCoordinate ArLocation
        {
            get
            {
                // In playback mode the stored playback position replaces the live fix, so
                // distances and the range filter follow the replayed location.
                return this.IsArInPlaybackMode ? this.ArPlaybackLocation : this.MapControl.LocationSource.Location;
            }
        }

        /// <summary>
        /// Cleared on every LiveSight visibility change. SetArMarkerImages uses it to activate AR
        /// images in AR map mode before LiveSight is visible.
        /// </summary>
        internal bool IsArStartedImmediately { get; set; }

        internal bool HasArResults
        {
            get
            {
                return this.ArResults != null && this.ArResults.Any();
            }
        }

        internal bool HasNonArResults
        {
            get
            {
                return base.PlacesResults != null && base.PlacesResults.Any();
            }
        }

        /// <summary>
        /// Set when entering ResumingLiveSightView and cleared when LiveSight becomes visible. It
        /// changes how HandlePrePositioningCheckView treats disabled positioning, and lets sensor
        /// updates return to LiveSightView.
        /// </summary>
        protected bool IsLiveSightResuming { get; set; }

        protected ArView PreviousLiveSightView { get { return this.previousLiveSightView; } }

        protected bool IsArMessageVisible
        {
            get
            {
                return this.isArMessageVisible;
            }

            // Raises IsExpandable only on an actual change; OnOverlayManagerContentChanging sets
            // it from the incoming overlay type.
            set
            {
                if (value != this.isArMessageVisible)
                {
                    this.isArMessageVisible = value;
                    this.OnPropertyChanged("IsExpandable");
                }
            }
        }

        protected bool SuppressDimmer
        {
            get
            {
                return this.suppressDimmer;
            }

            // Always raises IsMapDimmed, even for an unchanged value.
            set
            {
                this.suppressDimmer = value;
                this.OnPropertyChanged(IsMapDimmedPropertyName);
            }
        }

        protected MapControl MapControl { get; set;}
        protected LiveSight LiveSight { get; set; }

        protected bool IsLiveSightDisabled
        {
            get
            {
                return this.isLiveSightDisabled;
            }
            // Disabling drops the LiveSight event subscriptions. Setting it back to false only
            // clears the flag, so StartLiveSightMonitoring must be called to subscribe again; that
            // method does nothing while the flag is true.
            set
            {
                if (this.isLiveSightDisabled == value)
                {
                    return;
                }
                
                this.isLiveSightDisabled = value;
                
                if (this.isLiveSightDisabled)
                {
                    this.StopLiveSightMonitoring();
                }
            }
        }
        #endregion

        /// <summary>
        /// Methods used to start live sight.
        /// </summary>
        public virtual void StartLiveSight()
        {
            // AR map mode is set first so the dimmer binding and filtered PlacesResults are in
            // place before the first view handler runs.
            this.InArMapMode = true;
            // Both bindings need ExpandableComponent and do nothing when it is null.
            this.UpdateIsExpandableBinding();
            this.AddExpandableComponentBinding();
            // Without an available fix the session waits in the positioning check; otherwise it
            // goes straight to centering the map on the user.
            this.CurrentLiveSightView = this.MapControl.LocationSource.Status != LocationStatus.Available
                                        ? ArView.PrePositioningCheckView
                                        : ArView.CenterPositionView;
        }

        /// <summary>
        /// Methods used to stop live sight.
        /// </summary>
        /// <param name="animate">Animate start/stop.</param>
        public virtual void StopLiveSight(bool animate = true)
        {
            // The stopping view needs a visible LiveSight to hide; otherwise the session ends at
            // once through HandleNoneView.
            this.CurrentLiveSightView = (animate && this.LiveSight.IsVisible) ? ArView.StoppingLiveSightView : ArView.None;
        }

        /// <summary>
        /// This should make areas of live sight sensitive. This presentation should implement this so that live sight may be updated with latest sensor points outside of its current bounds.
        /// </summary>
        public virtual void RequestLiveSightPlaces()
        {
        }

        /// <summary>
        /// The base implementation does nothing. The stopping and None handlers call it so a
        /// subclass can abandon a pending places request.
        /// </summary>
        public virtual void CancelPlacesHandling()
        {
        }

        /// <summary>
        /// Adds a Dimmer layer binding to Map
        /// </summary>
        public bool AddMapDimmerBinding()
        {
            //Add dimmer property binding if it doesn't exist
            if (this.MapControl.Dimmer.GetBindingExpression(CydeNo.OneWorld.DimmerOverlay.IsDimmedProperty) == null)
            {
                // Binding to this instance's IsMapDimmed makes the dimmer follow every
                // IsMapDimmedPropertyName notification. The return value tells callers whether a
                // binding was created.
                this.MapControl.Dimmer.SetBinding(CydeNo.OneWorld.DimmerOverlay.IsDimmedProperty,
                    new Binding(IsMapDimmedPropertyName) { Source = this });

                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes a Dimmer layer binding from the map
        /// </summary>
        public void RemoveMapDimmerBinding()
        {
            // Clearing the property value also removes the binding, so IsMapDimmed changes no
            // longer reach the dimmer until AddMapDimmerBinding runs again.
            this.MapControl.Dimmer.ClearValue(CydeNo.OneWorld.DimmerOverlay.IsDimmedProperty);
        }

        /// <summary>
        /// Methods used to show live sight markers on live sight view and map.
        /// </summary>
        public void ShowLiveSightMarkers()
        {
            // Compares the search results already on the shared pin layer with PlacesResults,
            // which in AR map mode is the range-filtered list.
            var loadedResults = AppLayers.PinLayer.MapObjects.OfType<PlaceInfoBubbleData>().Select(placeData => placeData.SearchResult).ToList();
            // newResults holds pins whose place is not in PlacesResults; these are removed below.
            // If PlacesResults is null, every pin lands here and nothing is added back.
            var newResults = this.PlacesResults != null ? loadedResults.Except(this.PlacesResults).ToList() : loadedResults;
            // staleResults holds places not yet pinned; they get AR images and are added. Example:
            // pins A and B with PlacesResults B and C remove A, refresh B and add C.
            var staleResults = this.PlacesResults != null && loadedResults != null ? this.PlacesResults.Except(loadedResults).ToList() : null;

            AppLayers.PinLayer.MapObjects.RemoveRange(newResults.GetPlaceInfoBubbleData());
            // The remaining pins get their AR images rebuilt; pins outside arResults come back
            // untouched.
            foreach (var marker in AppLayers.PinLayer.MapObjects.OfType<PlaceInfoBubbleData>())
            {
                this.SetArMarkerImages(marker);
            }

            // Add markers which are not yet on the map
            if (staleResults != null)
            {
                AppLayers.PinLayer.MapObjects.AddRange(this.SetArMarkerImages(staleResults));
            }

            // Needed for transit layer
            LiveSightHelper.SetLivesightEnabled(true, AppLayers.PinLayer);
            // Removing before adding keeps one MarkersChanged subscription however often markers
            // are shown.
            AppLayers.PinLayer.MarkersChanged -= this.OnPinLayerMarkersChanged;
            AppLayers.PinLayer.MarkersChanged += this.OnPinLayerMarkersChanged;
        }
        
        /// <summary>
        /// Release resources when the associated page is unloaded or becomes inactive.
        /// </summary>
        /// <remarks>
        /// This might include asynchronous AI calls which are not part of the initial loading. Purpose of this method is to
        /// release the loaded components when it's not in the foreground, still have them initialized when returning back.
        /// </remarks>
        public override void Dispose()
        {
            // Everything the instance attached to shared objects is detached before results are
            // touched, so no handler runs against a disposed view model.
            var ls = this.LiveSight;
            ls.IsVisibleChanging -= this.OnIsLiveSightIsVisibleChanging;
            ls.IsVisibleChanged -= this.OnIsLiveSightIsVisibleChanged;
            ls.SensorStatusChanged -= this.OnLiveSightSensorStatusChanged;
            ls.ViewChanged -= this.OnLiveSightViewChanged;

            // Unsubscribe from overlay manager
            var overlayManager = this.MapControl.OverlayPresenter;
            if (overlayManager != null)
            {
                overlayManager.ContentChanging -= this.OnOverlayManagerContentChanging;
            }

            if (this.MapControl.LocationSource != null)
            {
                this.MapControl.LocationSource.StatusChanged -= this.OnLocationSourceStatusChanged;
            }
            this.MapControl.ViewChanged -= this.OnMyPositionCentered;

            // Remove event handlers
            if (this.ExpandableComponent != null)
            {
                this.ExpandableComponent.OpenAnimationStarted -= this.OnExpCompIsOpenAnimationStarted;
                this.ExpandableComponent.OpenAnimationCompleted -= this.OnOpenAnimationCompleted;
            }

            // Pending stop actions are dropped without running.
            this.liveSightStoppedActions.Clear();
            this.UnbindArEvents();
            this.ReleaseGpsTimeoutTimer();
            this.ReleaseNoResultsTimer();

            if (this.PlacesResults != null)
            {
                // Setting null also clears ArResults and does not trigger the no-results view,
                // which needs a non-null list.
                this.PlacesResults = null;

                // Clear markers if required
                if (!ls.IsVisible)
                {
                    // Search pins are cleared only when LiveSight is hidden; with LiveSight
                    // visible they stay on the map.
                    PlacesHelper.ClearSearchResults(true);
                }
            }

            // The dimmer binding points at this instance, so it is removed to stop the shared
            // dimmer following a disposed object.
            this.RemoveMapDimmerBinding();

            // Clear ArView markers from sensor data provider on live sight bounding box
            var textureProvider = this.MapControl.LiveSight.TextureProvider as LiveSightTextureProvider;
            // Only a LiveSightTextureProvider is cleared; other provider types are left alone.
            if (textureProvider != null)
            {
                textureProvider.Clear();
            }

            AppLayers.PinLayer.MarkersChanged -= this.OnPinLayerMarkersChanged;

            // The base class is disposed last, after all LiveSight-specific cleanup.
            base.Dispose();
        }

        /// <summary>
        /// Restore normal map (without LiveSight)
        /// </summary>
        public virtual void RestoreNormalMap()
        {
            // Undoes the session's changes to the map: hit testing, the favorites layer disabled
            // by ActivateLiveSight, the bottom margin and the pin layer.
            this.MapControl.IsHitTestVisible = true;

            var favoritesLayer = AppLayers.FavoritesLayer;
            if (favoritesLayer != null)
            {
                favoritesLayer.IsDisabled = false;
            }

            if (this.ExpandableComponent != null)
            {
                // restore appbar and zoomcontrol states (change map margin without touching map center pos)
                this.MapControl.HiddenMapMarginBottom = (int)this.ExpandableComponent.HeaderHeight;
            }

            // Re-plots the pins if the layer is empty and makes the pin layer visible.
            this.ShowPinMarkerLayerOnMap();
        }

        /// <summary>
        /// Methods used to resume LiveSight.
        /// </summary>
        public void ResumeLiveSight()
        {
            // Resuming applies only to a visible LiveSight; otherwise the call does nothing.
            if (!this.LiveSight.IsVisible)
            {
                return;
            }

            // Suspension is cleared before the view changes, so the camera view restarts even when
            // the resume message is skipped.
            this.Resume();

            // If stop message is already in progress, suppress resume message.
            if (this.CurrentLiveSightView == ArView.StoppingLiveSightView)
            {
                return;
            }

            // The resuming handler then checks all sensors and either returns to LiveSightView or
            // restarts the positioning check.
            this.CurrentLiveSightView = ArView.ResumingLiveSightView;
        }

        /// <summary>
        /// Methods used to suspend LiveSight.
        /// </summary>
        public void SuspendLiveSight()
        {
            if (!this.LiveSight.IsVisible)
            {
                return;
            }
            
            // Suspension is only set here. Resume, the stopping and None handlers, and an allowed
            // show of LiveSight clear it again.
            this.LiveSight.IsSuspended = true;            
        }

        /// <summary>
        /// Subscribes to relevant LiveSigt events
        /// </summary>
        public void StartLiveSightMonitoring()
        {
            var liveSight = this.LiveSight;
            // No subscriptions are made while LiveSight is missing or monitoring is disabled.
            if (liveSight == null || this.IsLiveSightDisabled)
            {
                return;
            }

            // The constructor already subscribed these, so each handler is removed before it is
            // added to avoid double calls.
            liveSight.IsVisibleChanging -= this.OnIsLiveSightIsVisibleChanging;
            liveSight.IsVisibleChanged -= this.OnIsLiveSightIsVisibleChanged;
            liveSight.SensorStatusChanged -= this.OnLiveSightSensorStatusChanged;
            liveSight.ViewChanged -= this.OnLiveSightViewChanged;

            liveSight.IsVisibleChanging += this.OnIsLiveSightIsVisibleChanging;
            liveSight.IsVisibleChanged += this.OnIsLiveSightIsVisibleChanged;
            liveSight.SensorStatusChanged += this.OnLiveSightSensorStatusChanged;
            liveSight.ViewChanged += this.OnLiveSightViewChanged;
        }

        /// <summary>
        /// Stops monitoring the livesight events
        /// </summary>
        public void StopLiveSightMonitoring()
        {
            var liveSight = this.LiveSight;
            if (liveSight == null)
            {
                return;
            }

            liveSight.IsVisibleChanging -= this.OnIsLiveSightIsVisibleChanging;
            liveSight.IsVisibleChanged -= this.OnIsLiveSightIsVisibleChanged;
            liveSight.SensorStatusChanged -= this.OnLiveSightSensorStatusChanged;
            liveSight.ViewChanged -= this.OnLiveSightViewChanged;
        }
        
        /// <summary>
        /// Handles the stopping of AR mode
        /// </summary>
        /// <param name="contextChangeCommand">The context change command that will be executed when the command has finished the stopping process</param>
        /// <param name="parameter">The parameter to pass into the context change command execute</param>
        internal void StopArMode(ContextChangeCommand contextChangeCommand, object parameter)
        {
            // Outside AR map mode, or with no command, the call returns and the command is not
            // executed.
            if (!this.InArMapMode || contextChangeCommand == null)
            {
                return;
            }
            
            // Close the opened panel
            if (this.ExpandableComponent.IsOpen)
            {
                this.ExpandableComponent.IsOpen = false;
            }

            // The command is queued rather than run, so it executes only after HandleNoneView has
            // torn the session down.
            this.liveSightStoppedActions.Add(() => contextChangeCommand.Execute(parameter));
            // A visible LiveSight goes through the stopping view and its hide events before
            // reaching None. A hidden one reaches None, and runs the queued command, during this
            // assignment.
            this.CurrentLiveSightView = this.LiveSight.IsVisible ? ArView.StoppingLiveSightView : ArView.None;
        }

        /// <summary>
        /// Releases no results timer
        /// </summary>
        internal void ReleaseNoResultsTimer()
        {
            if (this.noResultsTimer == null)
            {
                return;
            }

            // Detaching the tick handler before stopping ensures HandleNoResults is not called
            // again by this timer. Clearing the field lets HandleNoResultsView start a new
            // countdown later.
            this.noResultsTimer.Tick -= this.HandleNoResults;
            this.noResultsTimer.SafeStop();
            this.noResultsTimer = null;
        }

        /// <summary>
        /// Runs as the no-results timer's tick, NoResultsTimeout seconds after NoResultsView was
        /// entered, or when called directly. It ends the session and re-raises PlacesResults.
        /// </summary>
        internal virtual void HandleNoResults(object sender = null, EventArgs e = null)
        {
            // The timer is released first so the countdown fires at most once.
            this.ReleaseNoResultsTimer();
            this.Dispatcher.EnsureSync(() =>
            {
                this.CurrentLiveSightView = this.LiveSight.IsVisible ? ArView.StoppingLiveSightView : ArView.None;            
                this.OnPropertyChanged("PlacesResults");
            });
        }

        protected virtual void HandleCurrentLiveSightView()
        {
            // The header is set from the new view before its handler runs, because handlers may
            // move on to another view with its own header.
            this.SetHeaderState();
            // Views without a case here, such as CompassCalibrationView, PositioningCheckView,
            // CameraCheckView and PlayBackView, only update the header.
            switch (this.currentLiveSightView)
            {
                case ArView.PrePositioningCheckView:
                    {
                        this.HandlePrePositioningCheckView();
                        break;
                    }

                case ArView.CenterPositionView:
                    {
                        this.HandleCenterPositionView();
                        break;
                    }

                case ArView.LiveSightPlacesView:
                    {
                        this.HandleLiveSightPlacesView();
                        break;
                    }
                case ArView.NoResultsView:
                    {
                        this.HandleNoResultsView();
                        break;
                    }
                case ArView.LiveSightView:
                    {
                        this.HandleLiveSightView();
                        break;
                    }

                case ArView.ResumingLiveSightView:
                    {
                        this.HandleResumingLiveSightView();
                        break;
                    }
                case ArView.StoppingLiveSightView:
                    {
                        this.HandleStoppingLiveSightView();
                        break;
                    }

                case ArView.None:
                    {
                        this.HandleNoneView();
                        break;
                    }
            }
        }

        protected virtual void HandlePrePositioningCheckView()
        {
            var source = this.MapControl.LocationSource;

            // Without a location source the user's position cannot be found, so the session ends.
            if (source == null)
            {
                this.CurrentLiveSightView = this.LiveSight.IsVisible ? ArView.StoppingLiveSightView : ArView.None;
                return;
            }

            // With positioning disabled, the session ends when resuming while application
            // positioning is enabled, or when LocationHelper.CheckPositioningEnabled returns
            // false. Its second argument is true only outside a resume, and it is not called at
            // all in the first case.
            if (source.Status == LocationStatus.Disabled &&
                ((this.IsLiveSightResuming && LocationHelper.IsApplicationPositioningEnabled()) ||
                    !LocationHelper.CheckPositioningEnabled(false, !this.IsLiveSightResuming)))
            {
                // If positioning cannot be enabled, go to map view from live sight view.
                this.CurrentLiveSightView = this.LiveSight.IsVisible ? ArView.StoppingLiveSightView : ArView.None;
                return;
            }

            // An available fix skips the wait and moves straight on to centering.
            if (source.Status == LocationStatus.Available)
            {
                this.CurrentLiveSightView = ArView.CenterPositionView;
                return;
            }

            // A running GPS timeout timer means the wait is already set up, so repeated entries
            // add nothing.
            if (this.gpsTimeoutTimer != null)
            {
                return;
            }

            // Whichever comes first, an Available or Disabled status or the 15 second timeout,
            // calls HandlePositioning, which detaches this handler and releases the timer.
            source.StatusChanged -= this.OnLocationSourceStatusChanged;
            source.StatusChanged += this.OnLocationSourceStatusChanged;

            this.gpsTimeoutTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
            this.gpsTimeoutTimer.Tick += this.OnGpsTimeoutTimerTick;
            this.gpsTimeoutTimer.SafeStart();
        }

        protected virtual void HandleCenterPositionView()
        {
            // Before LiveSight starts, the zoom is raised to at least the LiveSight default; once
            // started, the current zoom is kept. Example: zoom 12 with a default of 16 gives 16,
            // while zoom 18 stays 18.
            double zoom = this.IsLiveSightStarted ? this.MapControl.ZoomLevel : Math.Max(this.MapControl.ZoomLevel, this.MapControl.LiveSight.Settings.LiveSightMapDefaultZoomLevel);
            var currentLocation = this.ArLocation;

            var pixelRectangle = this.MapControl.GetViewPixelBounds().GetAdjustedViewPixelBounds(this.MapControl.ControlsMargin);
            // The user counts as centered when their position lies inside the view bounds minus
            // the controls margin. Then the places step starts at once, before the camera
            // animation below.
            if (pixelRectangle.Contains(this.MapControl.ConvertGeoCoordinateToViewportPoint(currentLocation)))
            {
                this.IsCurrentPositionCentered = true;
                this.CurrentLiveSightView = ArView.LiveSightPlacesView;
            }
            else
            {
                // Otherwise the next map ViewChanged finishes centering through
                // OnMyPositionCentered, which detaches itself after one call.
                this.IsCurrentPositionCentered = false;
                this.MapControl.ViewChanged -= this.OnMyPositionCentered;
                this.MapControl.ViewChanged += this.OnMyPositionCentered;
            }

            // The map is animated to the user's position in both cases.
            this.MapControl.SetView(MapAnimationKind.Parabolic, currentLocation, zoom);
        }

        protected virtual void HandleLiveSightPlacesView(bool refresh = false)
        {
            // Use default places results to make ar markers faster
            if (this.HasPlacesResults && !refresh)
            {
                this.ShowLiveSightMarkers();
                this.HandlePlacesLoadingFinished();
                return;
            }

            // With no places yet, or when refresh is true, loading is left to the
            // RequestLiveSightPlaces override; the base version does nothing.
            this.RequestLiveSightPlaces();
        }

        protected virtual void HandlePlacesLoadingFinished()
        {
            // Without places the session shows the no-results state, which ends it after
            // NoResultsTimeout seconds.
            if (!this.HasPlacesResults)
            {
                if (this.CurrentLiveSightView == ArView.NoResultsView)
                {
                    //BL tries to set the same state twice after we have stopped live sight
                    this.HandleNoResultsView();
                }
                else
                {
                    this.CurrentLiveSightView = ArView.NoResultsView;
                }

                return;
            }

            // Any open info bubble is closed before the camera view takes over.
            MapService.Current.CloseInfoBubble();

            // A session already started only needs to return to LiveSightView. Otherwise LiveSight
            // is shown, and the visibility events then set LiveSightView.
            if (this.IsLiveSightStarted)
            {
                this.CurrentLiveSightView = ArView.LiveSightView;
                return;
            }

            this.ActivateLiveSight();
        }

        protected virtual void HandleNoResultsView()
        {
            // A pending timer means this state is already counting down, so repeated calls do not
            // restart or double it.
            if (this.noResultsTimer != null)
            {
                return;
            }

            this.OnPropertyChanged("IsExpandable");
            // After NoResultsTimeout (2 s), HandleNoResults stops the session.
            this.noResultsTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(NoResultsTimeout) };
            this.noResultsTimer.Tick += this.HandleNoResults;
            this.noResultsTimer.Start();
        }

        protected virtual void HandleLiveSightView()
        {
            // Only clears a suspension, and only while LiveSight is visible.
            this.Resume();
        }

        protected virtual void HandleResumingLiveSightView()
        {
            this.IsLiveSightResuming = true;
            // With every sensor available, the session returns to the camera view straight away.
            if (this.LiveSight.Sensors.All(kvp => kvp.Value == SensorStatus.Available))
            {
                this.CurrentLiveSightView = ArView.LiveSightView;
                return;
            }

            // Otherwise the positioning check is deferred through the dispatcher, so it runs after
            // the current view change and its notifications have finished. IsLiveSightResuming
            // makes that check use its resume rules.
            Deployment.Current.Dispatcher.BeginInvoke(() => { this.CurrentLiveSightView = ArView.PrePositioningCheckView; });
        }

        protected virtual void HandleStoppingLiveSightView()
        {
            this.IsArMessageVisible = false;
            this.CancelPlacesHandling();
            this.ArResults = null;
            this.LiveSight.IsContentVisible = true;
            this.LiveSight.IsSuspended = false;

            // The message, pending loads and AR results are reset first. A hidden LiveSight has
            // nothing to animate, so the session jumps to None.
            if (!this.LiveSight.IsVisible)
            {
                this.CurrentLiveSightView = ArView.None;
                return;
            }

            this.MapControl.LiveSight.ActivationAnimation = ActivationAnimation.Default;
            // Hiding with the default animation raises the visibility events, and
            // OnIsLiveSightIsVisibleChanged then sets None to finish teardown.
            this.LiveSight.IsVisible = false;
        }

        protected virtual void HandleNoneView()
        {
            this.arMarkersNeedUpdate = false;
            this.IsLiveSightStarted = false;
            this.IsArMessageVisible = false;
            // Leaving AR map mode re-adds the dimmer binding through the InArMapMode setter, so
            // RemoveMapDimmerBinding below must come after it.
            this.InArMapMode = false;
            this.CancelPlacesHandling();
            this.ArResults = null;

            // A LiveSight that is still visible is hidden without animation, with content shown
            // and suspension cleared, and the pins lose their AR images.
            if (this.LiveSight.IsVisible)
            {
                this.MapControl.LiveSight.ActivationAnimation = ActivationAnimation.None;
                this.LiveSight.IsContentVisible = true;
                this.LiveSight.IsSuspended = false;
                this.LiveSight.IsVisible = false;
                
                // Restore normal markers
                this.RestoreNormalMarkers(true);
            }

            this.UnbindArEvents();
            this.RestoreNormalMap();
            this.RemoveMapDimmerBinding();

            this.OnPropertyChanged("PlacesResults");

            // The queued actions are copied and the list cleared before running them. An action
            // that touches the list then cannot disturb this loop, and none runs twice.
            var actionsToExecute = this.liveSightStoppedActions.ToList();
            this.liveSightStoppedActions.Clear();
            
            foreach (var action in actionsToExecute)
            {
                action();
            }
        }

        protected void ActivateLiveSight(bool animate = true)
        {
            var favLayer = AppLayers.FavoritesLayer;
            if (favLayer != null)
            {
                // Favorites are hidden while LiveSight is shown; RestoreNormalMap and
                // ShowPinMarkerLayerOnMap re-enable them.
                favLayer.IsDisabled = true;
            }

            this.MapControl.LiveSight.ActivationAnimation = animate
                                                                ? ActivationAnimation.Default
                                                                : ActivationAnimation.None;
            // Setting visible raises IsVisibleChanging. Unless the view is LiveSightPlacesView,
            // the change is cancelled there and the AR flow is started instead.
            this.LiveSight.IsVisible = true;
        }
        
        protected void ReleaseGpsTimeoutTimer()
        {
            if (this.gpsTimeoutTimer == null)
            {
                return;
            }

            this.gpsTimeoutTimer.Tick -= this.OnGpsTimeoutTimerTick;
            this.gpsTimeoutTimer.SafeStop();
            // Clearing the field lets HandlePrePositioningCheckView set up a new wait later;
            // HandlePositioning and Dispose release it.
            this.gpsTimeoutTimer = null;
        }

        /// <summary>
        /// Generates bounding box aram with specified radius starting in center location.
        /// </summary>
        /// <param name="radius">Radius in meters.</param>
        /// <returns>BoundingBox of the specified area.</returns>
        protected LocationRectangle GetArBoundingBox(uint radius = NearbyArRadius)
        {
            // The radius is doubled to a side length, giving a square around ArLocation. Example:
            // the default 6000 m radius yields a 12000 m by 12000 m box.
            var width = radius * 2;
            return this.ArLocation.CreateBoundingRectangle(width, width);
        }

        protected virtual void ShowPinMarkerLayerOnMap()
        {
            AppLayers.FavoritesLayer.IsDisabled = false;

            // Pins are plotted only when the layer has none, so existing pins are not duplicated.
            if (this.HasPlacesResults && !AppLayers.PinLayer.MapObjects.Any())
            {
                PlacesHelper.ShowSearchResultsOnMap(this.PlacesResults, zoomToFirstSearchResult: false, onePinOpen: false);
            }
            AppLayers.PinLayer.IsVisible = true;
        }

        protected virtual void SetArViewNoResultsHeader()
        {
            this.HeaderState = ExpCompHeaderControl.HeaderState.Error;
            this.HeaderText = LocalizedResourceStrings.LIVESIGHT_HEADER_NO_RESULTS;
            this.HeaderSubText = string.Empty;
        }

        protected virtual void SetArViewNoneHeader()
        {
            // The None header is Ready when the unfiltered base list has at least one place, and
            // Error otherwise.
            this.HeaderState = base.PlacesResults != null && base.PlacesResults.Any() ?
                ExpCompHeaderControl.HeaderState.Ready : ExpCompHeaderControl.HeaderState.Error;
        }

        protected void UnbindArEvents()
        {
            // Detaches the tap and panel animation handlers added by BindArEvents; HandleNoneView
            // and Dispose call this.
            this.MapControl.ObjectTap -= this.OnLiveSightItemTap;

            if (this.ExpandableComponent != null)
            {
                this.ExpandableComponent.OpenAnimationStarted -= this.OnExpCompIsOpenAnimationStarted;
            }
        }

        protected void BindArEvents()
        {
            // remove event handlers just in case
            this.UnbindArEvents();
            this.MapControl.ObjectTap += this.OnLiveSightItemTap;
            if (this.ExpandableComponent != null)
            {
                this.ExpandableComponent.OpenAnimationStarted += this.OnExpCompIsOpenAnimationStarted;
                // Syncing with the panel's current state sets LiveSight content visibility right
                // away instead of waiting for the next animation.
                this.IsExpandableComponentOpen = this.ExpandableComponent.IsOpen;
            }
        }

        /// <summary>
        /// Filter for Live Sight for showing only interesting places around on live sight.
        /// </summary>
        /// <param name="markers">Markers eligible for live sight.</param>
        /// <returns>List of points that will be shown on live sight.</returns>
        protected virtual IEnumerable<IMarker> ArResultFilter(IEnumerable<IMarker> markers)
        {
            // Only place markers carrying a search result within NearbyArRadius of ArLocation
            // pass; every other marker type is dropped from the camera view.
            return markers.OfType<PlaceInfoBubbleData>().Where(m => m.SearchResult != null && 
                this.IsArResult(m.SearchResult));
        }

        private bool IsArResult(SearchResult result)
        {
            // Places without a location, or with an unknown one, never count. Example: with the
            // 6000 m radius, a place 5999 m away counts and one 6001 m away does not; in playback
            // the distance is measured from the playback location.
            return result != null &&
                result.Location != null &&
                !result.Location.IsUnknown &&
                result.Location.GetDistanceTo(this.ArLocation) <= NearbyArRadius;
        }

        /// <summary>
        /// Attached property used as a change hook. AddExpandableComponentBinding binds it on the
        /// panel's layout root to that root's TranslateY, so panel movement invokes the change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ExpandableComponentTranslation =
            DependencyProperty.RegisterAttached("RenderTransform.TranslateY", typeof(double), typeof(LiveSightViewModelBase), new PropertyMetadata(OnExpCompTranslateValueChanged));

        private static void OnExpCompTranslateValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The callback acts only when the object carrying the value is a
            // LiveSightViewModelBase; for any other object it returns.
            var lsvm = sender as LiveSightViewModelBase;
            if (lsvm == null)
            {
                return;
            }

            // The panel's IsOpen is copied through the IsExpandableComponentOpen setter, which
            // updates LiveSight content visibility.
            lsvm.IsExpandableComponentOpen = lsvm.ExpandableComponent.IsOpen;
        }

        /// <summary>
        /// Get average color from top middle part of markers tilted up image. Set the color to full screen AR arrow. Used in Find Me notAR tile
        /// </summary>
        private void SetLsArrowColor()
        {
            // Gathers markers from visible LiveSight-enabled layers, and uses them only when
            // exactly one marker is found.
            var visibleLayers = this.MapControl.Layers.Where(l => l.IsVisible && l.IsLiveSightEnabled).ToList();
            var markers = new List<IMarker>();
            foreach (var layer in visibleLayers)
            {
                markers.AddRange(layer.MapObjects.OfType<IMarker>().ToList());
            }
            if (markers.Count != 1)
            {
                return;
            }

            // Needed because for some reason we call this method 4 times when AR starts and a layer
            // still contains many AR markers, now all but one are removed so
            // only one marker color is used in full screen ar arrow.
            var marker = markers[0];
            if (marker == null)
            {
                return;
            }

            // The watched marker is swapped only when a different marker is found, so image
            // updates keep re-running this method for the current one.
            if (this.liveSightMarker != marker)
            {
                this.UnsubscribeLiveSightMarkerEvents();
                this.liveSightMarker = marker;
                this.SubscribeLiveSightMarkerEvents();
            }

            // Decodes the tilted-up image into bitmap bytes only when all of its data is present;
            // the width and height outputs are not used afterwards.
            byte[] result = null;
            if (marker.LiveSightImages != null && marker.LiveSightImages.TiltedUpImage != null &&
                marker.LiveSightImages.TiltedUpImage.ImageData != null &&
                marker.LiveSightImages.TiltedUpImage.ImageData.Data != null &&
                marker.LiveSightImages.TiltedUpImage.ImageData.Data.Count() > 0)
            {
                var width = 0;
                var height = 0;
                result = marker.LiveSightImages.TiltedUpImage.ImageData.Data.ToBitmapBytes(out width, out height);
            }
            // The brush is set only when more than 125 bytes were decoded, so every index read
            // below lies within the array.
            if (result != null && result.Count() > 125)
            {
                // From bottom left -> 123 (R), 124 (G), 125 (B), 126 (A)
                // We use alpha value (level of transparency)
                LiveSight.ArrowIndicatorBckColor =
                    new SolidColorBrush(
                        Color.FromArgb(result[125], result[124], result[123], result[122]));
            }
        }

        private void SubscribeLiveSightMarkerEvents()
        {
            // Nothing is subscribed without a stored marker. Otherwise, image changes on the
            // marker or on its tilted-up image recompute the arrow colour.
            if (this.liveSightMarker == null)
            {
                return;
            }
            
            this.liveSightMarker.ImageDataChanged += this.OnLiveSightMarkerImageDataChanged;
            if (this.liveSightMarker.LiveSightImages != null && 
                this.liveSightMarker.LiveSightImages.TiltedUpImage != null)
            {
                this.liveSightMarker.LiveSightImages.TiltedUpImage.ImageDataChanged += this.OnTiltedUpImageImageDataChanged;
            }
        }

        private void UnsubscribeLiveSightMarkerEvents()
        {
            if (this.liveSightMarker == null)
            {
                return;
            }

            this.liveSightMarker.ImageDataChanged -= this.OnLiveSightMarkerImageDataChanged;
            if (this.liveSightMarker.LiveSightImages != null &&
                this.liveSightMarker.LiveSightImages.TiltedUpImage != null)
            {
                this.liveSightMarker.LiveSightImages.TiltedUpImage.ImageDataChanged -= this.OnTiltedUpImageImageDataChanged;
            }
            // Clearing the field lets SetLsArrowColor subscribe again for the next marker it
            // finds.
            this.liveSightMarker = null;
        }

        private void OnTiltedUpImageImageDataChanged(object sender, EventArgs e)
        {
            // Both image-change handlers route SetLsArrowColor through the deployment dispatcher's
            // EnsureSync.
            Deployment.Current.Dispatcher.EnsureSync(this.SetLsArrowColor);
        }

        private void OnLiveSightMarkerImageDataChanged(object sender, EventArgs e)
        {
            Deployment.Current.Dispatcher.EnsureSync(this.SetLsArrowColor);
        }

        private void OnPinLayerMarkersChanged(object sender, MapObjectCollectionChangedEventArgs args)
        {
            // Added place markers get AR images, and the arrow colour is recomputed for the new
            // marker set.
            if (args.AddedMarkers != null)
            {
                foreach (var marker in args.AddedMarkers.OfType<PlaceInfoBubbleData>())
                {
                    this.SetArMarkerImages(marker);
                }

                this.SetLsArrowColor();
            }

            // Removed markers drop the IsFavorite subscription, so a removed place no longer
            // rebuilds images.
            if (args.RemovedMarkers != null)
            {
                foreach (var marker in args.RemovedMarkers.OfType<PlaceInfoBubbleData>().Where(marker => marker.SearchResult != null))
                {
                    marker.SearchResult.PropertyChanged -= this.OnSearchResultPropertyChanged;
                }
            }
        }

        private IEnumerable<IMarker> SetArMarkerImages(IEnumerable<SearchResult> results)
        {
            var markers = new List<IMarker>();

            // The input is materialised once so it is enumerated only one time.
            var searchResults = results as SearchResult[] ?? results.ToArray();
            if (results != null && searchResults.Length > 0)
            {
                // Each result's bubble data goes through the single-marker overload; places out of
                // range or absent from arResults come back without AR images.
                markers.AddRange(searchResults.Select(result => this.SetArMarkerImages(result.GetPlaceInfoBubbleData() as PlaceInfoBubbleData)));
            }

            return markers;
        }

        private PlaceInfoBubbleData SetArMarkerImages(PlaceInfoBubbleData marker)
        {
            // Markers without a search result, out of range, or missing from a non-null arResults
            // are returned unchanged.
            if (marker == null || marker.SearchResult == null ||
                !this.IsArResult(marker.SearchResult) ||
                (this.arResults != null && !this.ArResults.Any(m => m.Equals(marker.SearchResult))))
            {
                return marker;
            }

            // The AR view fallback for this marker's favorite kind is loaded once into a static
            // array and shared by later markers and instances; only that kind is built on this
            // call.
            if (fallbackArViewFavIconBitmap == null && marker.SearchResult.IsFavorite)
            {
                // no resizing
                fallbackArViewFavIconBitmap =
                                    MediaManipulationHelper.ScaleImage(
                                        MediaManipulationHelper.GetResourceBytes(
                                            PlacesIconHelper.GetFallbackIconUri(
                                                "ar_search", true)), 1, 1);
            }
            else if (fallbackArViewIconBitmap == null && !marker.SearchResult.IsFavorite)
            {
                // no resizing
                fallbackArViewIconBitmap =
                                    MediaManipulationHelper.ScaleImage(
                                        MediaManipulationHelper.GetResourceBytes(
                                            PlacesIconHelper.GetFallbackIconUri(
                                                "ar_search", false)), 1, 1);
            }

            // The map fallback is resized to 66 by 66, converted with WxgaToWvga and
            // ScreenHelper.ToNativeSize, so the bytes match the map marker size.
            if (fallbackMapFavIconBitmap == null && marker.SearchResult.IsFavorite)
            {
                var size = ScreenHelper.ToNativeSize(new Size(66, 66).WxgaToWvga());
                fallbackMapFavIconBitmap = MediaManipulationHelper.ResizeImage(
                    MediaManipulationHelper.GetResourceBytes(
                        PlacesIconHelper.GetFallbackIconUri(
                            "ar_map", true)), size.Width, size.Height);
            }
            else if (fallbackMapIconBitmap == null && !marker.SearchResult.IsFavorite)
            {
                var size = ScreenHelper.ToNativeSize(new Size(66, 66).WxgaToWvga());
                fallbackMapIconBitmap = MediaManipulationHelper.ResizeImage(
                    MediaManipulationHelper.GetResourceBytes(
                        PlacesIconHelper.GetFallbackIconUri(
                            "ar_map", false)), size.Width, size.Height);
            }

            // The 77 by 77 AR view image starts with the fallback bytes and is then given the
            // place's icon data provider through SetDataAsync.
            var scaleAll = new RasterImageData(new Size(77, 77))
                {
                    Size = new Size(77, 77),
                    Data =
                        marker.SearchResult.IsFavorite ? fallbackArViewFavIconBitmap : fallbackArViewIconBitmap
                };

            var scaleMap = new RasterImageData(new Size(66, 66).WxgaToWvga())
                {
                    Data = marker.SearchResult.IsFavorite ? fallbackMapFavIconBitmap : fallbackMapIconBitmap
                };

            scaleAll.SetDataAsync(PlacesIconHelper.GetArViewIconDataProvider(marker.SearchResult, new NoTransform(), true));
            scaleMap.SetDataAsync(PlacesIconHelper.GetArMapIconDataProvider(marker.SearchResult, new NoTransform(), true));

            // LiveSight images
            marker.LiveSightImages.TiltedUpImage = new MarkerImage
            {
                RenderTransformOrigin = new Point(0.5, 1),
                ImageData = scaleAll
            };

            // Both images are anchored at bottom centre; the tilted-down image uses the map-size
            // icon.
            marker.LiveSightImages.TiltedDownImage = new MarkerImage
            {
                RenderTransformOrigin = new Point(0.5, 1),
                ImageData = scaleMap
            };

            // Unsubscribe to avoid duplicate event subscription
            marker.SearchResult.PropertyChanged -= this.OnSearchResultPropertyChanged;
            // Re-adding after removal keeps one subscription however often images are rebuilt.
            marker.SearchResult.PropertyChanged += this.OnSearchResultPropertyChanged;

            // && binds before ||, so images are active when LiveSight is visible, or in AR map
            // mode when AR started immediately.
            marker.LiveSightImages.IsActive = this.IsLiveSightVisible || this.InArMapMode && this.IsArStartedImmediately;

            return marker;
        }

        private void OnSearchResultPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only favorite changes matter here, because they select a different icon.
            if (e.PropertyName != "IsFavorite")
            {
                return;
            }

            // The pin is found by reference to the changed search result; a result no longer
            // pinned is ignored.
            var data = AppLayers.PinLayer.MapObjects.OfType<PlaceInfoBubbleData>()
                    .FirstOrDefault(marker => (object)marker.SearchResult == sender);
            if (data == null)
            {
                return;
            }

            // No dispatcher needed
            this.SetArMarkerImages(data);
        }

        private void SetHeaderState()
        {
            // Result and end views get a final header state; every other view, including the check
            // and centering steps, shows Loading.
            switch (this.CurrentLiveSightView)
            {
                case ArView.NoResultsView:
                    this.SetArViewNoResultsHeader();
                    break;
                case ArView.None:
                    this.SetArViewNoneHeader();
                    break;
                case ArView.LiveSightView:
                case ArView.PlayBackView:
                case ArView.StoppingLiveSightView:
                    this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;
                    break;
                default:
                    this.HeaderState = ExpCompHeaderControl.HeaderState.Loading;
                    break;
            }
        }

        private void UpdateArResultsWithinRange(IEnumerable<SearchResult> results)
        {
            var resultsArray = results as SearchResult[] ?? results.ToArray();
            if (results == null || !resultsArray.Any())
            {
                this.arResults = null;
                return;
            }
            // The field is written without raising ArResults, so callers raise notifications
            // themselves. A non-empty input with nothing in range gives an empty array, which
            // HasArResults treats as no results.
            this.arResults = resultsArray.Where(IsArResult).ToArray();
        }

        private void HandlePositioning()
        {
            var source = MapControl.LocationSource;
            // Runs once per wait: the status handler is detached and the timeout timer released
            // before deciding.
            source.StatusChanged -= this.OnLocationSourceStatusChanged;
            this.ReleaseGpsTimeoutTimer();

            // Disabled positioning goes back through the positioning check, which either ends the
            // session or waits again.
            if (source.Status == LocationStatus.Disabled)
            {
                this.HandlePrePositioningCheckView();
                return;
            }

            // Any status other than Available here means the wait ended without a fix, so the user
            // is told and the session ends.
            if (source.Status != LocationStatus.Available)
            {
                this.Dispatcher.EnsureSync(() =>
                {             
                    MessageBox.Show(LocalizedResourceStrings.POSITIONING_GPS_FAILED_MESSAGE, LocalizedResourceStrings.COMMUNICATION_CONNECTION_TIMEOUT_CAPTION, MessageBoxButton.OK);
                    this.CurrentLiveSightView = this.LiveSight.IsVisible ? ArView.StoppingLiveSightView : ArView.None;
                });
                return;
            }

            this.CurrentLiveSightView = ArView.CenterPositionView;
        }

        private void UpdateIsExpandableBinding()
        {
            if (this.ExpandableComponent == null)
            {
                return;
            }

            // The IsExpandable binding is created only once; later calls keep the existing one.
            if (this.ExpandableComponent.GetBindingExpression(UIComponents.ExpandableComponent.IsExpandableProperty) == null)
            {
                this.ExpandableComponent.SetBinding(UIComponents.ExpandableComponent.IsExpandableProperty, new Binding("IsExpandable") { Source = this });
            }
        }

        private void AddExpandableComponentBinding()
        {
            if (this.ExpandableComponent == null)
            {
                return;
            }

            const string Path = "RenderTransform.TranslateY";

            var binding = new Binding(Path) { Source = this.ExpandableComponent.ExpCompLayoutRoot };
            // SetBinding replaces any earlier binding of the hook property on the layout root, so
            // repeated starts do not stack bindings.
            this.ExpandableComponent.ExpCompLayoutRoot.SetBinding(ExpandableComponentTranslation, binding);
        }

        private void Resume()
        {
            if (!this.LiveSight.IsVisible)
            {
                return;
            }

            this.LiveSight.IsSuspended = false;
        }

        private void RestoreNormalMarkers(bool updateIcons)
        {
            // Restore normal markers
            foreach (var marker in AppLayers.PinLayer.MapObjects.OfType<PlaceInfoBubbleData>())
            {
                marker.SearchResult.PropertyChanged -= this.OnSearchResultPropertyChanged;
                // With updateIcons false, only the subscriptions are dropped and the AR images
                // stay active.
                if (updateIcons)
                {
                    marker.LiveSightImages.IsActive = false;
                }
            }
        }

        private void UpdateArMarkers(bool updateDistances)
        {
            // Distances are refreshed from ArLocation when asked. Then the base list is refiltered
            // to the AR range and the pins are resynced.
            if (updateDistances)
            {
                PlacesHelper.UpdateDistanceValues(base.PlacesResults.ToObservable(), this.ArLocation);
            }

            this.UpdateArResultsWithinRange(base.PlacesResults);
            this.ShowLiveSightMarkers();
        }

        private void OnExpCompIsOpenAnimationStarted(object sender, GeneralEventArgs e)
        {
            // Result carries the panel's target open state, so content visibility changes as the
            // animation begins rather than when it ends.
            var isOpen = (bool)e.Result;
            this.IsExpandableComponentOpen = isOpen;
        }

        /// <summary>
        /// Event handler for the GPS timout timer Tick events.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnGpsTimeoutTimerTick(object sender, EventArgs e)
        {
            // Fires when 15 seconds pass without the location source reporting Available or
            // Disabled.
            this.HandlePositioning();
        }

        /// <summary>
        /// Event handler for the Map location source status changed event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnLocationSourceStatusChanged(object sender, LocationStatus e)
        {
            // Intermediate statuses are ignored; only Available or Disabled end the wait.
            if (e != LocationStatus.Available && e != LocationStatus.Disabled)
            {
                return;
            }

            this.HandlePositioning();
            // PlacesResults is re-raised so its getter can filter with the new location.
            this.OnPropertyChanged("PlacesResults");
        }
        
        private void OnMyPositionCentered(object sender, OneWorld.MapViewChangedEventArgs mapViewChangedEventArgs)
        {
            // The handler detaches itself, so it runs only once per centering attempt.
            this.MapControl.ViewChanged -= this.OnMyPositionCentered;
            ILocationSource source = this.MapControl.LocationSource;

            // When the view change was cancelled, the map centre is set directly to the current
            // position.
            if (mapViewChangedEventArgs != null && mapViewChangedEventArgs.Canceled && source != null && 
                    source.Location != null && !source.Location.IsUnknown)
            {
                this.MapControl.Center = this.MapControl.LocationSource.Location;
            }

            // If the session has moved on in the meantime, nothing more happens.
            if (this.CurrentLiveSightView != ArView.CenterPositionView)
            {
                return;
            }

            this.IsCurrentPositionCentered = true;
            this.CurrentLiveSightView = ArView.LiveSightPlacesView;
        }

        private void OnIsLiveSightIsVisibleChanging(object sender, LiveSightIsVisibleEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Cleared on every visibility change, whether it is allowed or cancelled.
            this.IsArStartedImmediately = false;

            if (!e.IsVisible)
            {
                // A suspended LiveSight being hidden because its view model is deactivated is kept
                // alive instead of hidden.
                if (this.LiveSight.IsSuspended &&
                    e.Reason.GetValueOrDefault() == LiveSightChangeReason.ViewModelDeactivated && e.Reason.HasValue)
                {
                    // don't hide live sight, only suspend it - i.e. pause the playback
                    e.Cancel = true;
                    // The backing field is written directly, so no handler runs and no
                    // notification is raised; the session is left ready to be shown again.
                    this.currentLiveSightView = ArView.LiveSightPlacesView;
                    return;
                }

                // Any other hide marks the session stopped and moves to the stopping view.
                this.IsLiveSightStarted = false;
                this.CurrentLiveSightView = ArView.StoppingLiveSightView;
                return;
            }

            // LiveSight may only appear from LiveSightPlacesView. Any other attempt is cancelled
            // and, if no session is running, starts the full AR flow through the dispatcher.
            if (this.CurrentLiveSightView != ArView.LiveSightPlacesView)
            {
                e.Cancel = true;
                if (!this.IsLiveSightStarted)
                {
                    this.Dispatcher.BeginInvoke(this.StartLiveSight);
                }
            }
            else
            {
                // An allowed show clears suspension and attaches the tap and panel handlers.
                this.LiveSight.IsSuspended = false;
                this.BindArEvents();
            }
        }

        private void OnIsLiveSightIsVisibleChanged(object sender, LiveSightIsVisibleEventArgs e)
        {
            if (e.IsVisible)
            {
                // Once shown, resume is over, the session counts as started and the camera view is
                // set; the arrow colour is then computed for the shown marker.
                this.IsLiveSightResuming = false;
                this.IsLiveSightStarted = true;
                this.CurrentLiveSightView = ArView.LiveSightView;
                this.SetLsArrowColor();
            }
            else
            {
                this.UnsubscribeLiveSightMarkerEvents();
                AppLayers.PinLayer.MarkersChanged -= this.OnPinLayerMarkersChanged;
                // Once hidden, marker watching stops, and pins lose AR images only when the reason
                // was a sensor failure; the None view then finishes teardown.
                var isUpdateIcons = e.Reason.HasValue && e.Reason.Value == LiveSightChangeReason.SensorsFailed;
                this.RestoreNormalMarkers(isUpdateIcons);
                this.CurrentLiveSightView = ArView.None;
            }
        }

        private void OnLiveSightViewChanged(object sender, LiveSightViewChangedEventArgs e)
        {
            // Playback mode follows the LiveSight's current view, which also switches ArLocation
            // between the playback and the live position.
            this.IsArInPlaybackMode = (e.Current == LiveSightView.PlayBack);

            // FreezeView
            if (e.Previous == LiveSightView.PlayBack)
            {
                // On leaving playback, a failure shows an error message; otherwise an active
                // session resumes.
                if (e.IsFailed)
                {
                    MessageBox.Show(AppResources.LIVESIGHT_FREEZEVIEW_ERROR_CAPTION, AppResources.COMMUNICATION_GENERAL_ERROR_CAPTION, MessageBoxButton.OK);
                }
                else if (this.CurrentLiveSightView != ArView.None)
                {
                    this.CurrentLiveSightView = ArView.ResumingLiveSightView;
                }
            }
            else if (this.IsArInPlaybackMode)
            {
                // On entering playback, the playback position is stored so distances and range use
                // it.
                this.ArPlaybackLocation = this.LiveSight.PlaybackLocation;
                this.CurrentLiveSightView = ArView.PlayBackView;
            }
        }

        private void OnLiveSightSensorStatusChanged(object sender, SensorStatusEventArgs e)
        {
            // Sensor changes are ignored while LiveSight is hidden, in playback, or when no event
            // data arrives.
            if (!this.LiveSight.IsVisible || this.CurrentLiveSightView == ArView.PlayBackView || e == null)
            {
                return;
            }

            if (e.Status == SensorStatus.Failed)
            {
                switch (e.Sensor)
                {
                    case LiveSightSensors.Gps:
                        // A GPS failure while suspended is ignored.
                        if (this.LiveSight.IsSuspended)
                        {
                            break;
                        }
                        // With device positioning off, CheckPositioningEnabled decides the
                        // outcome: true shows LiveSight again and false ends the session.
                        if (!LocationHelper.IsPositioningEnabled)
                        {
                            // Forced positioning is disabled
                            if (LocationHelper.CheckPositioningEnabled(false, true))
                            {
                                // "Location services are turned off. Would you like to enable them?" answered yes
                                this.LiveSight.IsVisible = true;
                                break;
                            }

                            // "Location services are turned off. Would you like to enable them?" answered no
                            this.CurrentLiveSightView = this.LiveSight.IsVisible ? ArView.StoppingLiveSightView : ArView.None;
                            break;
                        }

                        // Application specific positioning is disabled
                        MessageBox.Show(LocalizedResourceStrings.POSITIONING_GPS_FAILED_MESSAGE, LocalizedResourceStrings.COMMUNICATION_CONNECTION_TIMEOUT_CAPTION, MessageBoxButton.OK);
                        // With device positioning on, the GPS failure is reported and the session
                        // ends.
                        this.CurrentLiveSightView = this.LiveSight.IsVisible ? ArView.StoppingLiveSightView : ArView.None;

                        break;

                    case LiveSightSensors.Camera:
                        // A camera failure is reported and ends the session immediately, skipping
                        // the stopping animation.
                        MessageBox.Show(LocalizedResourceStrings.AR_ERROR_CAMERA_FAILED_MESSAGE, LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_CAPTION, MessageBoxButton.OK);
                        this.CurrentLiveSightView = ArView.None;
                        break;

                    default:
                        break;
                }
            }
            else if (e.Status == SensorStatus.Available && e.Sensor == LiveSightSensors.Gps && this.IsLiveSightStarted)
            {
                // Update AR markers on AR map markers with distance update if camera sensor is available
                if (this.LiveSight.Sensors[LiveSightSensors.Camera] == SensorStatus.Available)
                {
                    this.UpdateArMarkers(true);
                }
                else
                {
                    // and this is done when camera sensor is available.
                    this.arMarkersNeedUpdate = true;
                }
            }
            else if (e.Status == SensorStatus.Available && e.Sensor == LiveSightSensors.Camera && this.arMarkersNeedUpdate)
            {
                // A marker update deferred from an earlier GPS fix is consumed here, and applied
                // only if GPS is still available.
                this.arMarkersNeedUpdate = false;
                if (this.LiveSight.Sensors[LiveSightSensors.Gps] == SensorStatus.Available)
                {
                    this.UpdateArMarkers(true);
                }
            }

            // After the branches above, an unavailable sensor picks a check view in fixed
            // priority: compass, then GPS, then camera. Example: compass and camera both
            // unavailable give CompassCalibrationView.
            if (this.LiveSight.Sensors[LiveSightSensors.Compass] == SensorStatus.Unavailable)
            {
                this.CurrentLiveSightView = ArView.CompassCalibrationView;
            }
            else if (this.LiveSight.Sensors[LiveSightSensors.Gps] == SensorStatus.Unavailable)
            {
                this.CurrentLiveSightView = ArView.PositioningCheckView;
            }
            else if (this.LiveSight.Sensors[LiveSightSensors.Camera] == SensorStatus.Unavailable)
            {
                this.CurrentLiveSightView = ArView.CameraCheckView;
            }
            else if (this.IsLiveSightResuming)
            {
                // resume messages to light sensors when all the sensors are available
                if (this.LiveSight.Sensors.All(kvp => kvp.Value == SensorStatus.Available))
                {
                    this.CurrentLiveSightView = ArView.LiveSightView;
                }
            }
        }

        private void OnOverlayManagerContentChanging(object sender, OverlayEventArgs args)
        {
            var content = args.Current as LiveSightOverlay;
            // AR messages count as visible whenever the incoming overlay is a LiveSightOverlay,
            // which blocks expanding the panel.
            this.IsArMessageVisible = content != null;
            if (content == null)
            {
                return;
            }

            switch (content.OverlayType)
            {
                case LiveSightOverlay.OverlayTypes.PanelExpComp:
                    {
                        // Find Me Tile special handled here
                        if (this.ExpandableComponent.IsOpen)
                        {
                            // Remove overlay from map, if one, until ExpandableComponent is closed
                            this.MapControl.CurrentOverlay = null;
                            // While the panel is open, the overlay is held back and the event
                            // marked handled; OnOpenAnimationCompleted puts the overlay back once
                            // the panel has closed.
                            this.dragOverlay = args.Current;
                            this.ExpandableComponent.OpenAnimationCompleted -= this.OnOpenAnimationCompleted;
                            this.ExpandableComponent.OpenAnimationCompleted += this.OnOpenAnimationCompleted;
                            args.Handled = true;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void OnOpenAnimationCompleted(object sender, EventArgs e)
        {
            // Animations that leave the panel open are ignored and keep this handler attached.
            if (this.ExpandableComponent.IsOpen)
            {
                return;
            }
            this.ExpandableComponent.OpenAnimationCompleted -= this.OnOpenAnimationCompleted;
            if (this.dragOverlay == null)
            {
                return;
            }

            // The held overlay is shown once and then forgotten.
            this.MapControl.CurrentOverlay = this.dragOverlay;
            this.dragOverlay = null;
        }

        /// <summary>
        /// Tap on AR marker from AR map, handle it as regular search result
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnLiveSightItemTap(object sender, MapObjectTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only place markers are handled; other tapped objects are left alone.
            var data = e.MapObject as PlaceInfoBubbleData;
            if (data == null)
            {
                return;
            }

            // Use existing command
            this.command.Execute(data.SearchResult);
            // After the navigate command, which was created with the AR analytics context, runs
            // for the place, the tap is marked as handled.
            e.Handled = true;
        }
    }
}
