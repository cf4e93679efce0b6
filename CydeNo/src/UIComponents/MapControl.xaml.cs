/*
 * Extends the base map control and ties it to the phone page around it. It keeps the bottom
 * controls margin in step with the app bar size and the page offsets, and fades the map's controls
 * as the map slides sideways. It records which info bubble is opening or open. While an overlay
 * other than the dimmer is shown, it disables the page's application bar, keeping the prior
 * enabled states so they can be restored when the last overlay closes. The constructor wires the
 * theme, the transform notifications, the event handlers and the bubble templates; Dispose
 * detaches the handlers attached by BindEvents. ShowInfoBubble tries to open the matching object
 * already on a layer before falling back to the passed copy.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using HERE.Common;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.MapEngines.CALTATO;
using CydeNo.UIComponents.MapEngines.CALTATO.AppLayers;
using CydeNo.UIProcess;
using Microsoft.Phone.Shell;
using CydeNo.i18n;
using CydeNo.Annotations;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

namespace CydeNo.UIComponents
{
    
    /// <summary>
    /// Description for MapControl.
    /// </summary>
    public partial class MapControl : OneWorld.MapControl
    {

        #region Res+

        /// <summary>
        /// Only the Top of this offset is used, in HandleUpdatedHiddenMapMargin, which the change
        /// callback re-runs whenever the value changes.
        /// </summary>
        public static readonly DependencyProperty PageOffsetProperty = DependencyProperty.Register(
            "PageOffset", typeof (Thickness), typeof (MapControl), new PropertyMetadata(new Thickness(0, 0, 0, 0), OnPageOffsetChanged));

        /// <summary>
        /// Shares the PageOffset change callback, so either property changing recomputes the same
        /// bottom controls margin.
        /// </summary>
        public static readonly DependencyProperty HiddenMapMarginBottomProperty = DependencyProperty.Register(
            "HiddenMapMarginBottom", typeof (int), typeof (MapControl), new PropertyMetadata(0, OnPageOffsetChanged));

        /// <summary>
        /// Set when a non-dimmer overlay replaces the presenter content; it is read again when the
        /// last overlay closes so that overlay can be hidden.
        /// </summary>
        public static readonly DependencyProperty CurrentOverlayProperty = DependencyProperty.Register(
            "CurrentOverlay", typeof (Overlay), typeof (MapControl), new PropertyMetadata(null));

        #endregion

        #region const

        /// <summary>
        /// These bounds give the fallback corners in GetViewportWithMargin when a screen point has
        /// no geo coordinate.
        /// </summary>
        private const double LatitudeMaxValue = 90;
        private const double LongitudeMaxValue = 180;

        #endregion

        #region privates



        /// <summary>
        /// -1 marks that the default app bar size has not been read yet;
        /// HandleUpdatedHiddenMapMargin replaces it on first use.
        /// </summary>
        private double appBarSize = -1;

        /// <summary>
        /// Saved enabled states, keyed either by the page's app bar (its IsMenuEnabled) or by each
        /// button (its IsEnabled). It is filled when the first overlay opens, then replayed and
        /// cleared when the last one closes.
        /// </summary>
        private Dictionary<object, bool> applicationBarState; 

        /// <summary>
        /// True while navigation into the map options page is New. It stops
        /// HandleMapTransformChanged from overriding the zero controls opacity set for that page.
        /// </summary>
        private bool inMapOptions;

        #endregion

        #region publics



        public MapControl()
            : base(SettingsService.Current.SdkSettings)
        {
            this.InitializeComponent();

            // Load the Dimmer overlay
            Dimmer = new DimmerOverlay(this.OverlayPresenter);

            // Binding against the control itself lets the XAML reach properties such as
            // CurrentOverlay and PageOffset directly.
            this.DataContext = this;
            this.AreVenuesEnabled = false;

            this.ThemeChanged += this.OnMapThemeChanged;

            // Add translation transform to be used by LayoutController to slide maps off screen
            RenderTransform = new TranslateTransform();

            // Both run once here so the theme color and the controls margin start correct with the
            // default zero offsets, before any change callback fires.
            UpdateTheme();
            HandleUpdatedHiddenMapMargin();

            // Both axes are observed, but HandleMapTransformChanged only reads X from the
            // transform.
            ApplicationExtensions.RegisterNotification("TranslateTransform.Y", this, (s, e) => this.HandleMapTransformChanged(e));
            ApplicationExtensions.RegisterNotification("TranslateTransform.X", this, (s, e) => this.HandleMapTransformChanged(e));
            // handle bubble open states
            this.BindEvents();

            // Registers a content template for each bubble data type this control can show.
            this.InfoBubbleTemplateResolver.SetContentTemplate(typeof(PlaceInfoBubbleData));
            this.InfoBubbleTemplateResolver.SetContentTemplate(typeof(FavoriteInfoBubbleData));
            this.InfoBubbleTemplateResolver.SetContentTemplate(typeof(DirectionsPickerInfoBubbleData));

            // The teaser starts hidden and is added at the top of the visual root, above the map
            // content.
            this.MapTeaser = new MapTeaser()
                                 {
                                     VerticalAlignment = VerticalAlignment.Top,
                                     IsVisible = false,
                                 };
            this.VisualRoot.Children.Add(this.MapTeaser);

        }

        /// <summary>
        /// A new Thickness of 72 on every side is built on each read.
        /// </summary>
        public static  Thickness DefaultMargins { get { return new Thickness(72); } }

        public MapTeaser MapTeaser { get; private set; }

        public IFlippable InfoBubbleData { get; private set; }

        /// <summary>
        /// False both when no bubble is tracked and when the tracked one reports IsOpen as false.
        /// </summary>
        public bool IsInfoBubbleOpen { get { return this.InfoBubbleData != null && this.InfoBubbleData.IsOpen; } }

        public InfoBubbleMode InfoBubbleMode
        {
            get
            {
                // The exact type is compared, so a type derived from RevGeoInfoBubbleData reports
                // Normal.
                if (this.InfoBubbleData == null || this.InfoBubbleData.GetType() != typeof(RevGeoInfoBubbleData))
                    return InfoBubbleMode.Normal;
                else
                    return InfoBubbleMode.RevGeo;
            }
        }

        public int HiddenMapMarginBottom
        {
            get { return (int) GetValue(HiddenMapMarginBottomProperty); }
            set { SetValue(HiddenMapMarginBottomProperty, value); }
        }

        /// <summary>
        /// Exposes the RenderTransform that the constructor sets to a TranslateTransform; the
        /// layout code slides the map by changing it.
        /// </summary>
        public TranslateTransform TranslateTransform
        {
            get { return (TranslateTransform) GetValue(RenderTransformProperty); }
            set { SetValue( RenderTransformProperty, value ); }
        }

        public Thickness PageOffset
        {
            get { return (Thickness) GetValue(PageOffsetProperty); }
            set { SetValue(PageOffsetProperty, value); }
        }

        public DimmerOverlay Dimmer { get; private set; }

        public Overlay CurrentOverlay
        {
            get { return (Overlay) GetValue(CurrentOverlayProperty); }
            set { SetValue(CurrentOverlayProperty, value); }
        }

        public void Dispose()
        {
            UnBindEvents();
        }

        /// <summary>
        /// Returns at once while LiveSight is visible, and does nothing for null data.
        /// </summary>
        public async Task ShowInfoBubble(IFlippable data, bool animate = true)
        {
            // When opening a POI from LiveSight, do not show
            if (LiveSight.IsVisible)
                return;

            if (data != null)
            {
                // The 'data' parameter is a copy of the actual object that we need to present
                // Find and open the original IFlippable object which has its own IInfoRenderer
                IFlippable orgData = null;

                // Searches every layer's objects in order and stops at the first object that
                // equals data and is IFlippable. An equal object that is not IFlippable leaves
                // orgData null, so the search keeps going.
                int layerIdx = 0;
                while (orgData == null && layerIdx < Layers.AllLayers.Count)
                {
                    ILayer layer = Layers.AllLayers[layerIdx];

                    int objIdx = 0;
                    while (orgData == null && objIdx < layer.MapObjects.Count)
                    {
                        IMapObject mapObject = layer.MapObjects[objIdx];

                        if (mapObject != null && mapObject.Equals(data))
                        {
                            orgData = mapObject as IFlippable;
                        }

                        objIdx++;
                    }

                    layerIdx++;
                }

                // Opening the object already on the map lets its own renderer show the bubble; the
                // copy is not added anywhere.
                if (orgData != null)
                {
                    await orgData.Open( animate );
                    return;
                }

                // Add IFlippable InfoBubble data to map
                if (!(data is MyPositionInfoBubbleData))
                {
                    // With no match, the copy is added to the pin layer so it has a map host
                    // before opening; my-position data is opened without adding it.
                    MapEngines.NMAA.AppLayers.PinLayer.MapObjects.Add(data);
                }
                await data.Open(animate);
            }
        }

        /// <summary>
        /// A margin equal to default(Thickness) (all zeros) is replaced by ControlsMargin, so an
        /// explicit zero margin cannot be requested. The map size is in WVGA units: for example,
        /// physical 768×1280 at a scale of 1.6 gives 480×800.
        /// </summary>
        public Microsoft.Phone.Maps.Controls.LocationRectangle GetViewportWithMargin(Thickness margin = default(Thickness))
        {
            if (margin.Equals(default(Thickness)))
                margin = this.ControlsMargin;
            var mapSize = new Size(ScreenHelper.PhysicalWidth / ScreenHelper.CurrentToWvgaScale, ScreenHelper.PhysicalHeight / ScreenHelper.CurrentToWvgaScale);

            var topPoint = ConvertViewportPointToGeoCoordinate(new Point(margin.Left, margin.Top));
            // A corner that does not map to a coordinate falls back to the world's north-west
            // corner (90, -180); the bottom corner falls back to south-east (-90, 180).
            if (topPoint.IsUnknown)
            {
                topPoint = new GeoCoordinate(LatitudeMaxValue, -LongitudeMaxValue);
            }

            var bottomPoint = ConvertViewportPointToGeoCoordinate(new Point(mapSize.Width - margin.Right, mapSize.Height - margin.Bottom));
            if (bottomPoint.IsUnknown)
            {
                bottomPoint = new GeoCoordinate(-LatitudeMaxValue, LongitudeMaxValue);
            }

            // The rectangle is built from the top-left latitude and longitude and the bottom-right
            // latitude and longitude.
            return MapMathHelper.CreateBoundingRectangle(topPoint.Latitude, topPoint.Longitude, bottomPoint.Latitude, bottomPoint.Longitude);
        }

        #endregion

        #region events

        public event EventHandler<NavigationEventArgs> MapOptionsPageNavigated;

        #endregion

        #region overrides

        protected override void OnBubbleOpenStateChanging(object sender, InfoBubbleStatusEventArgs args)
        {
            // Only the Opening action keeps the object; any other action clears it before the base
            // handler runs.
            this.InfoBubbleData = args.Action == InfoBubbleStatusEventArgs.Status.Opening ? args.MapObject : null;
            base.OnBubbleOpenStateChanging(sender, args);
        }

        protected override void OnBubbleOpenStateChanged(object sender, InfoBubbleStatusEventArgs args)
        {
            // After the change completes, the object is kept only for Opened, so a closed bubble
            // leaves InfoBubbleData null.
            this.InfoBubbleData = args.Action == InfoBubbleStatusEventArgs.Status.Opened ? args.MapObject : null;
            base.OnBubbleOpenStateChanged(sender, args);
        }

        protected override void OnMapOptionsPageNavigated(NavigationEventArgs args)
        {
            // A New navigation means going into the options page and hides the controls; any other
            // mode, such as returning, shows them again.
            this.inMapOptions = args.NavigationMode == NavigationMode.New;
            this.ControlsOpacity = inMapOptions ? 0 : 1;
            base.OnMapOptionsPageNavigated(args);

            // Copying the handler to a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            var handler = this.MapOptionsPageNavigated;
            if (handler != null)
                handler(this, args);
        }

        #endregion

        #region methods

        /// <summary>
        /// This static callback serves both PageOffset and HiddenMapMarginBottom; senders that are
        /// not MapControl are ignored.
        /// </summary>
        private static void OnPageOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            var control = sender as MapControl;
            if (control != null)
            { 
                control.HandleUpdatedHiddenMapMargin();
            }
        }

        /// <summary>
        /// Opacity is 1 - |X| / (ClosedTranslatePosition - OpenTranslatePosition), passed through
        /// Cut(0, 1). For example, a span of 400 and X = -100 give a distance of 0.25 and an
        /// opacity of 0.75.
        /// </summary>
        private void HandleMapTransformChanged(DependencyPropertyChangedEventArgs e)
        {

            // Based on the map's X translation, determine the opacity of some of the map's controls. When the map
            // is fully visible (X = 0), the controls should be fully visible (Opacity = 1).
            if (!(e.NewValue is double) || this.inMapOptions)
                return;

            // When the map is scrolling away, the opacity of controls should be reduced (1 to 0) so that they are
            // nearly invisible by the time the map has scrolled off the screen.
            // When the map is scrolling back in, the opacity of controls should be increased (0 to 1).
            var newX = this.TranslateTransform.X;
            var distance = 0d;
            // A zero span would divide by zero, so the distance stays 0 and the controls keep full
            // opacity.
            if (!((ExpandableComponent.ClosedTranslatePosition - ExpandableComponent.OpenTranslatePosition).Equals(0)))
                distance = Math.Abs(newX)/(ExpandableComponent.ClosedTranslatePosition - ExpandableComponent.OpenTranslatePosition);
            this.ControlsOpacity = (1 - distance).Cut(0, 1);
        }

        private void OnMapThemeChanged(object sender, EventArgs e)
        {
            this.UpdateTheme();
        }

        private void BindEvents()
        {
            // Removing first means repeated calls never attach a handler twice; removing one that
            // was never added has no effect.
            this.UnBindEvents();

            this.PositionControlTap += this.OnPositionControlTap;
            this.OverlayPresenter.ContentChanging += this.OnOverlayManagerContentChanging;
        }

        private void UnBindEvents()
        {
            this.PositionControlTap -= this.OnPositionControlTap;
            this.OverlayPresenter.ContentChanging -= this.OnOverlayManagerContentChanging;
        }

        private void HandleUpdatedHiddenMapMargin()
        {
            // Check to get the default app bar size
            if (appBarSize.Equals(-1))
            {
                // A throwaway ApplicationBar is created only to read its DefaultSize, once per
                // control.
                var appBar = new ApplicationBar();
                appBarSize = appBar.DefaultSize;
            }
            // Change the map margins only if the page offset is smaller than
            // the app bar size or the requested overlap exceeds the App bar size.
            // There is an app bar when, the app bar is visible or its size is 0.
            // If there are less app bar buttons than would make the app bar visible
            // its size is 0 instead of being the default app bar size of Wp8

            this.ControlsMargin = new Thickness(0, 0, 0, Math.Max(appBarSize, HiddenMapMarginBottom - PageOffset.Top));

        }

        private void UpdateTheme()
        {
            // Light and Carbon themes get white at 0.35 opacity; all other themes get black at
            // 0.20.
            bool isLight = Theme.HasFlag(ThemeType.Light) || Theme.HasFlag(ThemeType.Carbon);

            var brush =
                new SolidColorBrush
                    {
                        Color = isLight ? Colors.White : Colors.Black,
                        Opacity = isLight ? 0.35 : 0.20
                    };

            // Update the runtime default lets + update the SDK settings object which are being
            // observed by the map via MapSettingsEnforcer
            NmapStyleHelper.DefaultMapThemeColor = brush.Color;
            // Writing the color to the settings object lets observers of the SDK settings pick up
            // the new theme color.
            SettingsService.Current.ApplicationSettings.MapThemeColor = brush.Color;
        }

        /// <summary>
        /// Offers to turn positioning back on only when the location source is disabled, the user
        /// setting is off and positioning is not disabled globally.
        /// </summary>
        private void OnPositionControlTap(object sender, EventArgs e)
        {
            var appSettings = SettingsService.Current.ApplicationSettings;

            // Only show when position status is Disabled and user has positioning disabled
            if (this.LocationSource != null &&
                this.LocationSource.Status == LocationStatus.Disabled &&
                appSettings != null &&
                !appSettings.IsUserPositioningEnabled &&
                !NmaaRuntime.Current.IsPositioningDisabledGlobally)
            {
                // A missing root frame still lets the dialog show; only the Settings page
                // suppresses it.
                var rootFrame = Application.Current.GetRootFrame();

                // Don't show the dialog if we're in the MapSettings page
                if (rootFrame == null || !(rootFrame.Content is UIProcess.Settings))
                {
                    var result = MessageBox.Show(
                        LocalizedResourceStrings.POSITIONING_APP_DISABLED_DIALOG_MESSAGE,
                        LocalizedResourceStrings.POSITIONING_APP_DISABLED_DIALOG_CAPTION,
                        MessageBoxButton.OKCancel);

                    // Accepting enables the user setting, then starts the location source and
                    // turns on tracking.
                    if (result == MessageBoxResult.OK)
                    {
                        appSettings.IsUserPositioningEnabled = true;

                        this.LocationSource.Start();
                        this.IsTracking = true;
                    }
                }
            }
        }

        private void OnOverlayManagerContentChanging(object sender, OverlayEventArgs e)
        {
            // Transitions involving only the dimmer are ignored: the dimmer appearing, or the
            // dimmer closing with nothing after it.
            if (e == null || e.Current == Dimmer || (e.Previous == Dimmer && e.Current == null))
                return;

            // Marking the event handled means this control decides how the overlay is shown or
            // hidden.
            e.Handled = true;
            if (e.Current != null)
            {
                // Add
                CurrentOverlay = e.Current;
            }
            else if (CurrentOverlay != null)
            {
                // Remove
                this.OverlayPresenter.Hide(CurrentOverlay);
            }

            var currentFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            var currentPage = currentFrame == null ? null : currentFrame.Content as PhoneApplicationPage;

            // CurrentOverlay has already been updated above, so a page without an app bar skips
            // only the enable or disable step.
            if (currentPage == null || currentPage.ApplicationBar == null)
                return;

            // don't disable ApplicationBar for the LiveSight info bubble overlay
            if (e.Current is LiveSightOverlay && ((LiveSightOverlay)e.Current).OverlayType == LiveSightOverlay.OverlayTypes.InfoBubble)
                return;

            // Overlay-to-overlay switches, where both Current and Previous are set, leave the
            // saved states alone, so the states from before the first overlay are the ones
            // restored.
            if (applicationBarState == null)
                applicationBarState = new Dictionary<object, bool>();

            // null paramater indicates closing the last overlay
            if (e.Current == null)
            {
                foreach (var kvPair in applicationBarState)
                {
                    var appBar = kvPair.Key as IApplicationBar;
                    var itemMenu = kvPair.Key as IApplicationBarMenuItem;

                    if (appBar != null)
                    {
                        currentPage.ApplicationBar.IsMenuEnabled = kvPair.Value;
                    }
                    else if (itemMenu != null)
                    {
                        // Buttons are found again by reference in the current bar; a saved button
                        // that is no longer present is skipped.
                        var idx = currentPage.ApplicationBar.Buttons.IndexOf(itemMenu);

                        if (idx > -1 && idx < currentPage.ApplicationBar.Buttons.Count)
                        {
                            ((IApplicationBarMenuItem)currentPage.ApplicationBar.Buttons[idx]).IsEnabled = kvPair.Value;
                        }
                    }
                }

                applicationBarState.Clear();

                return;
            }
            // null paramater indicates it's the first overlay
            else if (e.Previous == null)
            {
                // Any leftover states are dropped before the current menu and button states are
                // captured and then disabled.
                applicationBarState.Clear();

                applicationBarState.Add(currentPage.ApplicationBar, currentPage.ApplicationBar.IsMenuEnabled);
                currentPage.ApplicationBar.IsMenuEnabled = false;

                foreach (var btn in currentPage.ApplicationBar.Buttons.OfType<IApplicationBarMenuItem>())
                {
                    applicationBarState.Add(btn, btn.IsEnabled);
                    btn.IsEnabled = false;
                }
            }
        }

        #endregion
    }
}
