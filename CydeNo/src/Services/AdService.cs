/*
 * Shows one advertisement on the map as a pin and, when its placement spot is the map, in a teaser
 * panel. An ad comes from the ads provider or from a caller. Each ad is checked, stored as
 * CurrentAd, turned into info-bubble data for the pin layer, and pushed into the teaser control.
 * While a teaser is active, map and app events are subscribed through weak listeners: taps, holds,
 * heads-up changes and an out-of-bounds viewport close it, and navigation hides or reshows it.
 * Impression and click tracking URIs are fired as plain HTTP requests. CloseMapTeaser detaches
 * every event before it drops the teaser reference.
 */
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Maps.Services;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using CydeNo.Services.Analytics;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities.Ads;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Events;
using CydeNo.Services.Requests;
using CydeNo.Services.Requests.Ads;
using CydeNo.Services.Requests.Trackings;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble.Data;
using static CydeNo.UIComponents.MapEngines.NMAA.AppLayers;
using CydeNo.UIProcess.Commands;
using CydeNo.OneWorld;
using CydeNo.OneWorld.ImageService.Transforms;
using System;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Collections.Generic;

namespace CydeNo.Services
{
    /// <summary>
    /// Owns the ad state for one map: the current ad, its action, its pin data and whether the
    /// teaser control is active. Its methods are meant to be called from the UI thread, because
    /// they touch controls and the shared pin layer.
    /// </summary>
    public class AdService
    {
        /// <summary>
        /// Top margin cut from the viewport before deciding that an ad's position is visible. The
        /// info-bubble check in IsAdWithinBounds adds 60 more to it.
        /// </summary>
        public const int MarkerMinTopMargin = 120;
        private const int TeaserHeight = 72;
        /// <summary>
        /// Marker icons are fetched already scaled to this native size through a SizeTransform,
        /// both for the teaser icon and for the pin image.
        /// </summary>
        public static readonly Size MarkerSize = ScreenHelper.ToNativeSize(PlaceMarkerImageData.DefaultMarkerSize);

        private readonly AdsProvider adsProvider = new AdsProvider();
        /// <summary>
        /// The teaser control given at construction. MapTeaser points at it only while the teaser
        /// is active, and is null again after CloseMapTeaser.
        /// </summary>
        private readonly MapTeaser cachedMapTeaser;
        private readonly UIComponents.MapControl map;
        /// <summary>
        /// Built from the first action of the current ad. OnActionTap runs it, so it must be set
        /// before the teaser events are attached.
        /// </summary>
        private AdAction adAction;
        /// <summary>
        /// RemoveMapMarker cancels this source, and ShowMapMarker checks it before adding the pin.
        /// ShowAdAsync swaps in a fresh source for each ad. A RemoveAd that runs after the swap but
        /// before the pin is added therefore stops the pin from appearing.
        /// </summary>
        private CancellationTokenSource adCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Each listener field keeps its handler object, so DetachDismissEvents can unsubscribe the
        /// same instance that was attached.
        /// </summary>
        private WeakEventListener<AdService, object, MapObjectTappedEventArgs> mapObjectTapListener;
        private WeakEventListener<AdService, object, EventArgs> teaserActionTapListener;
        private WeakEventListener<AdService, object, EventArgs> teaserTapListener;
        private WeakEventListener<AdService, object, EventArgs> themeListener;
        private WeakEventListener<AdService, object, MapGestureEventArgs> mapTapListener;
        private WeakEventListener<AdService, object, MapGestureEventArgs> mapHoldListener;
        private WeakEventListener<AdService, object, EventArgs> headsUpListenerListener;
        private WeakEventListener<AdService, object, NavigationEventArgs> mapOptionsListener;
        private WeakEventListener<AdService, object, EventArgs> viewPortListener;
        private WeakEventListener<AdService, object, InfoBubbleStatusEventArgs> infoBubbleOpenStateChangingListener;
        private WeakEventListener<AdService, object, InfoBubbleTapEventArgs> infoBubbleTapListener;
        private WeakEventListener<AdService, object, NavigationEventArgs> appNavigatedListener;
        private static TimeSpan maximumRequestTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Default zoom threshold of 14. It is a static, settable property, so it is shared by all
        /// instances and can be changed from outside.
        /// </summary>
        static AdService()
        {
            MinZoomLevel = 14;
        }

        public static double MinZoomLevel { get; set; }

        /// <summary>
        /// Set when the pin is added to the layer. RemoveMapMarker uses it to still try a removal
        /// when no bubble data exists.
        /// </summary>
        private bool isMarkerAdded = false;

        private bool preventTeaserShow;

        /// <summary>
        /// Built from the ad's placement. Its Spot decides whether the teaser is used at all or
        /// only the pin.
        /// </summary>
        private TeaserPlacementData teaserPlacementData;

        /// <summary>
        /// The pin object for the current ad. It is found again in the pin layer by Equals, not by
        /// reference.
        /// </summary>
        private IFlippable currentAdBubbleData;

        /// <summary>
        /// Both arguments are required. The teaser is only cached here and becomes active the first
        /// time a map-spot ad is shown.
        /// </summary>
        public AdService(MapTeaser mapTeaser, UIComponents.MapControl map)
        {
            if (mapTeaser == null)
            {
                throw new ArgumentNullException("mapTeaser");
            }
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            this.cachedMapTeaser = mapTeaser;
            this.map = map;
        }
        ~AdService()
        {
        }

        /// <summary>
        /// Closed means no teaser is active, either before the first map ad or after
        /// CloseMapTeaser. Opened and Hidden follow the control's IsVisible.
        /// </summary>
        public MapTeaserState MapTeaserState
        {
            get
            {
                if (this.MapTeaser == null)
                {
                    return MapTeaserState.Closed;
                }
                return this.MapTeaser.IsVisible ? MapTeaserState.Opened : MapTeaserState.Hidden;
            }
        }

        /// <summary>
        /// Set only through SetCurrentAdAsync and cleared only by RemoveAd.
        /// </summary>
        public TeaserOfferResponse CurrentAd { get; private set; }

        /// <summary>
        /// Marks that the current ad's impression is still owed. It is cleared once the impression
        /// is sent or the ad is removed.
        /// </summary>
        public bool ImpressionTrackingToSend { get; private set; }


        /// <summary>
        /// Setting this to true does not hide a teaser already shown; it only blocks later showing.
        /// Switching it back to false with an ad present shows the teaser and sends any pending
        /// impression. Assigning the same value again does nothing.
        /// </summary>
        public bool PreventTeaserShow
        {
            get { return preventTeaserShow; }
            set
            {
                if (preventTeaserShow == value)
                {
                    return;
                }
                preventTeaserShow = value;
                if (!preventTeaserShow && this.CurrentAd != null)
                {
                    this.ShowMapTeaser();
                    this.TryToSendImpressionTracking();
                }
            }
        }

        /// <summary>
        /// The string must be an absolute URI. A relative or malformed one makes the Uri
        /// constructor throw, and the exception reaches the caller, as do any request failures.
        /// </summary>
        public async Task<TeaserDetailResponse> GetDetailsAsync(string detailUri)
        {
            var detailsUri = new Uri(detailUri, UriKind.Absolute);
            var request = new AdsDetailRequest(detailsUri);
            return await request.ExecuteAsync();
        }

        private MapTeaser MapTeaser { get; set; }

        /// <summary>
        /// True only when the compass button's content is a CompassButton that reports itself
        /// visible. Any missing piece yields false.
        /// </summary>
        private bool IsCompassVisible
        {
            get
            {
                var compassVisibile = this.map != null && this.map.CompassButton != null && this.map.CompassButton.Content is CompassButton && ((CompassButton)this.map.CompassButton.Content).IsVisible;

                return compassVisibile;
            }
        }

        private bool CanShowAdOnMap
        {
            get
            {
                return this.map.Heading.Equals(0) && !this.IsCompassVisible;
            }
        }

        /// <summary>
        /// Fetches the category icon scaled to MarkerSize and decodes it into a BitmapImage. Any
        /// failure returns null, including a null offer or category, invalid icon data, or a decode
        /// error. UpdateMapTeaser treats null as "teaser not updated".
        /// </summary>
        public async Task<BitmapSource> GetAdMarkerIcon(TeaserOfferResponse offer)
        {
            try
            {
                var advertisment = new AdMarkerIconInfo(offer.Category.Icon);
                var icon = await PlacesIconHelper.GetPlacesIcon(advertisment, new SizeTransform(AdService.MarkerSize));
                if (ImageData.IsValid(icon.Data))
                {
                    using (var imageStream = new MemoryStream())
                    {
                        imageStream.Write(icon.Data, 0, icon.Data.Length);
                        // Writing leaves the stream at its end. Without rewinding, SetSource would
                        // read nothing.
                        imageStream.Position = 0;
                        BitmapImage image = new BitmapImage();
                        image.SetSource(imageStream);
                        return image;
                    }
                }
            }
            catch (Exception)
            {
                // error while loading i don't want to continue
            }
            return null;
        }

        /// <summary>
        /// Returns the right half of the list-usage category icon. For a 96-pixel-wide icon, width
        /// is 48 and the crop is Rect(48, 0, 48, height), which covers columns 48 to 95. For an odd
        /// width of 97, the same rectangle is used and column 96 is dropped. Crop errors give an
        /// empty 0×0 bitmap, while load errors give null.
        /// </summary>
        public async Task<BitmapSource> GetListIcon(TeaserOfferResponse advertisment)
        {
            try
            {
                var iconInfo = new PlacesIconInfo(advertisment.Category.Icon);
                iconInfo.Usage = IconUsage.List;
                var categoryIcon = iconInfo;
                var icon = await PlacesIconHelper.GetPlacesIcon(categoryIcon, new NoTransform());
                if (ImageData.IsValid(icon.Data))
                {
                    using (var imageStream = new MemoryStream())
                    {
                        imageStream.Write(icon.Data, 0, icon.Data.Length);
                        imageStream.Position = 0;
                        BitmapImage batmap = new BitmapImage();
                        batmap.SetSource(imageStream);
                        var writeableBatmap = new WriteableBitmap(batmap);
                        int height = batmap.PixelHeight;
                        int width = batmap.PixelWidth / 2;
                        try
                        {
                            return ImageManipulationHelper.CropImage(writeableBatmap, new Rect(width, 0, width, height));
                        }
                        catch (ArgumentException)
                        {
                            return new WriteableBitmap(0, 0);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            return new WriteableBitmap(0, 0);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // error while loading i don't want to continue
            }
            return null;
        }

        public async Task ShowAdAsync(AdContext context)
        {
            // The first offer, else the first listing, of the teaser answer; none leaves the
            // current ad as it is.
            var response = await this.adsProvider.GetAdsAsync(context);
            var ads = response == null ? null : response.Ads;
            // Offers come before listings, and a missing array counts as empty. For example, no
            // offers and listings [L1, L2] gives L1. The ad found is shown opened, with its
            // impression marked as owed.
            var ad = ads == null ? null : (ads.Offers ?? new TeaserOfferResponse[0]).Concat(ads.Listings ?? new TeaserOfferResponse[0]).FirstOrDefault();
            await this.ShowAdAsync(ad, MapTeaserState.Opened, true);
        }

        /// <summary>
        /// A null ad, or one that fails IsAdValid, changes nothing, and the previous ad stays
        /// shown. Otherwise the ad becomes current and its action and placement are stored. For map
        /// placement the teaser is filled and set to the requested state. The pin is refreshed for
        /// every placement.
        /// </summary>
        public async Task ShowAdAsync(TeaserOfferResponse ad, MapTeaserState teaserState = MapTeaserState.Opened, bool impressionTrackingToSend = false)
        {
            if (ad != null)
            {
                if (IsAdValid(ad))
                {
                    // Captured before SetCurrentAdAsync replaces CurrentAd, so the check below can
                    // tell a new ad from a repeated one.
                    TeaserOfferResponse oldAd = this.CurrentAd;

                    await this.SetCurrentAdAsync(ad);

                    this.ImpressionTrackingToSend = impressionTrackingToSend;
                    this.teaserPlacementData = TeaserPlacementData.Create(ad.Placement);

                    // From this point we will expect that it will play at map teaser:
                    this.adAction = AdAction.Create(ad.Actions.First(), ad.Header.BusinessName);
                    // Actions.First cannot throw here, because IsAdValid requires at least one
                    // action.
                    this.adCancellationToken = new CancellationTokenSource();

                    if (this.teaserPlacementData.Spot == TeaserSpotType.Map)
                    {
                        // The teaser is taken from the cache only for a different ad. For a
                        // repeated ad after CloseMapTeaser, MapTeaser stays null, so the update
                        // and the show or hide below do nothing.
                        if (ad != oldAd)
                        {
                            this.CreateMapTeaser();
                        }

                        // A teaser requested as Closed gets no event subscriptions. Closed also
                        // falls into the default branch below, which detaches events and drops the
                        // teaser.
                        if (teaserState != MapTeaserState.Closed)
                        {
                            this.AttachDismissEvents();
                        }

                        // The result is not checked. If the icon cannot be loaded, the teaser
                        // keeps its previous texts but is still shown or hidden.
                        await this.UpdateMapTeaser(ad, this.adAction);

                        switch (teaserState)
                        {
                            case MapTeaserState.Opened:
                                this.ShowMapTeaser();
                                break;
                            case MapTeaserState.Hidden:
                                this.HideMapTeaser();
                                break;
                            default:
                                this.CloseMapTeaser();
                                break;
                        }
                    }

                    this.ShowMapMarker();
                }
            }
        }

        /// <summary>
        /// Closing first detaches all events and restores the system tray. Removing the marker
        /// cancels any pending pin add. currentAdBubbleData is kept, and a later ShowAdAsync with
        /// any ad rebuilds it because CurrentAd is null.
        /// </summary>
        public void RemoveAd()
        {
            this.CloseMapTeaser();
            this.RemoveMapMarker();
            this.CurrentAd = null;
            this.adAction = null;
            this.ImpressionTrackingToSend = false;
        }

        /// <summary>
        /// Click tracking is sent before the location is read. A tap is therefore counted even when
        /// an unreadable position ends the method without navigating.
        /// </summary>
        public void HandleTeaserTap(AnalyticsService.EntryPoint entryPoint)
        {
            if (CurrentAd == null)
            {
                return;
            }

            SendClickTracking();

            GeoCoordinate adLocation;
            try
            {
                adLocation = CurrentAd.Header.Location.Position.ToGeoCoorindate();
            }
            catch (Exception)
            {
                return;
            }

            // The info-bubble data is the first ad pin in the layer, or null if none is present.
            var adPlace = new AdPlace()
            {
                Id = this.CurrentAd.Header.PlaceId,
                IconBaseUrl = this.CurrentAd.Category.Icon,
                Location = adLocation,
                Title = this.CurrentAd.Header.BusinessName,
                AdDetailsUri = this.CurrentAd.Details,
                InfoBubbleData = PinLayer.MapObjects.OfType<AdsInfoBubbleData>().FirstOrDefault(),
            };

            var request = new NavigateToAdCommand(entryPoint);
            request.Execute(adPlace);
        }

        /// <summary>
        /// Packs the error type and details under the ad-error activity and raises one analytics
        /// event with this service as sender.
        /// </summary>
        internal void LogError(AnalyticsService.AdErrorType errorType, string errorDetails)
        {
            var parameters = new Dictionary<object, object>
            {
                { AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.AdError },
                { AnalyticsService.HACLogParameters.AdErrorType,  errorType },
                { AnalyticsService.HACLogParameters.AdErrorDetails,  errorDetails },
            };

            AnalyticsService.Current.FireAnalyticsEvent(this, new AnalyticsEventArgs(parameters));
        }

        internal void DismissMapTeaser()
        {
            this.CloseMapTeaser();
        }

        /// <summary>
        /// The ad counts as visible only if its position lies inside the viewport trimmed by 120 at
        /// the top and by the map controls' bottom margin. When an info bubble is open, the
        /// bubble's anchor must also lie inside a viewport trimmed by 180 at the top. A null offer
        /// returns false.
        /// </summary>
        internal bool IsAdWithinBounds(TeaserOfferResponse offer)
        {
            var locationBounds = this.map.GetViewportWithMargin(new Thickness(0, MarkerMinTopMargin, 0, this.map.ControlsMargin.Bottom));

            if (offer == null || !locationBounds.WithinGeoBounds(offer.Header.Location.Position.ToGeoCoorindate()))
            {
                return false;
            }

            var infoBubbleLocationBounds = this.map.GetViewportWithMargin(new Thickness(0, MarkerMinTopMargin + 60, 0, this.map.ControlsMargin.Bottom));

            if (this.map.IsInfoBubbleOpen && !infoBubbleLocationBounds.WithinGeoBounds(this.map.InfoBubbleData.Location))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the impression at most once per ad. The flag is cleared only after a send, so a
        /// missing URI leaves it set.
        /// </summary>
        internal void TryToSendImpressionTracking()
        {
            if (!this.ImpressionTrackingToSend || this.CurrentAd == null || this.CurrentAd.Track == null || this.CurrentAd.Track.Impression == null)
            {
                return;
            }

            SendTracking(this.CurrentAd.Track.Impression);
            this.ImpressionTrackingToSend = false;
        }

        /// <summary>
        /// Has no once-only flag, so every tap sends a click request.
        /// </summary>
        internal void SendClickTracking()
        {
            if (this.CurrentAd == null || this.CurrentAd.Track == null || this.CurrentAd.Track.Click == null)
            {
                return;
            }
            SendTracking(this.CurrentAd.Track.Click);
        }

        /// <summary>
        /// Prefers the first listing and falls back to the first offer. This is the opposite order
        /// from ShowAdAsync(AdContext).
        /// </summary>
        private static TeaserOfferResponse GetAdInfo(TeaserResponse response)
        {
            if (response == null || response.Ads == null)
            {
                return null;
            }
            if (response.Ads.Listings != null && response.Ads.Listings.Any())
            {
                return response.Ads.Listings.First();
            }
            if (response.Ads.Offers != null && response.Ads.Offers.Any())
            {
                return response.Ads.Offers.First();
            }
            return null;
        }

        /// <summary>
        /// Header, Provider and at least one action are required. Category and location are not
        /// checked here; later steps guard them with their own checks and catches.
        /// </summary>
        private bool IsAdValid(TeaserOfferResponse offer)
        {
            if (offer == null
                || offer.Header == null
                || offer.Provider == null
                || offer.Actions == null
                || !offer.Actions.Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When the same ad is set again, the existing bubble data is kept and not rebuilt.
        /// </summary>
        private async Task SetCurrentAdAsync(TeaserOfferResponse offer)
        {
            if (this.CurrentAd == offer)
            {
                return;
            }

            this.CurrentAd = offer;

            await this.CreateAdBubbleDataAsync(this.CurrentAd);
        }

        /// <summary>
        /// Refreshes the pin for the current bubble data. An equal pin already in the layer is
        /// removed and re-added. It is left alone only when it is the very object shown in the open
        /// info bubble, so an open bubble is not disturbed.
        /// </summary>
        private void ShowMapMarker()
        {
            var adBubbleData = this.currentAdBubbleData;
            if (adBubbleData == null)
            {
                return;
            }

            var marker = PinLayer.MapObjects.FirstOrDefault(m => m.Equals(adBubbleData));
            var adsInfoBubbleData = this.map.IsInfoBubbleOpen ? this.map.InfoBubbleData as AdsInfoBubbleData : null;

            if (marker != null)
            {
                if (ReferenceEquals(marker, adsInfoBubbleData) && adBubbleData.Equals(adsInfoBubbleData))
                {
                    return; // same marker, no need to update
                }

                PinLayer.MapObjects.Remove(marker);
            }

            // The old pin is removed even when cancellation was requested. Only the re-add is
            // skipped.
            if (this.adCancellationToken.IsCancellationRequested)
            {
                return;
            }

            this.isMarkerAdded = true;
            PinLayer.MapObjects.Add(adBubbleData);
        }

        private void RemoveMapMarker()
        {
            // Cancelling first stops a ShowAdAsync still in progress from adding its pin
            // afterwards.
            this.adCancellationToken.Cancel();

            var adBubbleData = this.currentAdBubbleData;
            if (adBubbleData == null && !(this.isMarkerAdded))
            {
                return;
            }

            this.isMarkerAdded = false;

            var marker = PinLayer.MapObjects.FirstOrDefault(m => m.Equals(adBubbleData));
            if (marker != null)
            {
                PinLayer.MapObjects.Remove(marker);
            }
        }

        /// <summary>
        /// Builds the pin data only when the business name, location, position, category and
        /// provider are all present. If a field is missing or the position cannot be converted, the
        /// method returns and the previous currentAdBubbleData stays. An exception from the icon
        /// fetch clears the data and is rethrown to ShowAdAsync's caller.
        /// </summary>
        private async Task CreateAdBubbleDataAsync(TeaserOfferResponse ad)
        {
            try
            {
                if (ad != null && ad.Header != null && ad.Header.BusinessName != null && ad.Header.Location != null && ad.Header.Location.Position != null && ad.Category != null && ad.Provider != null)
                {
                    // This is critical that geo position is valid
                    GeoCoordinate geoCoordinate;
                    try
                    {
                        geoCoordinate = ad.Header.Location.Position.ToGeoCoorindate();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    var infoImage = new AdMarkerIconInfo(ad.Category.Icon);
                    var imageData = await PlacesIconHelper.GetPlacesIcon(infoImage, new SizeTransform(MarkerSize));

                    var iBubbleData = new AdsInfoBubbleData
                    {
                        PlaceId = ad.Header.PlaceId,
                        Location = geoCoordinate,
                        Provider = ad.Provider.Attribution,
                        Title = ad.Header.BusinessName,
                        Description = ad.Header.MainMessageText,
                        CallToAction = ad.Actions.FirstOrDefault(),
                        AdDetailsUri = ad.Details,
                        AdIconBaseUri = ad.Category.Icon,
                        MarkerImage = { ImageData = imageData, RenderTransformOrigin = PlacesIconHelper.DefaultIconRenderOrigin },
                        ZIndex = 200,
                    };

                    try
                    {
                        // GetDistanceTo returns meters, and the cast truncates, so 1234.9 m
                        // becomes 1234. A value of -1 means the distance is unknown: the position
                        // is unknown, there is no location source, or its status is not Success.
                        iBubbleData.Distance = geoCoordinate == null || geoCoordinate.IsUnknown || this.map.LocationSource == null || this.map.LocationSource.Status != LocationStatus.Success ? -1
                                                    : (int)geoCoordinate.GetDistanceTo(this.map.LocationSource.Location);
                    }
                    catch (Exception)
                    {
                        iBubbleData.Distance = -1;
                    }

                    this.currentAdBubbleData = iBubbleData;
                }
            }
            catch (Exception)
            {
                this.currentAdBubbleData = null;
                throw;
            }
        }

        /// <summary>
        /// Detaches first, so repeated calls never subscribe a handler twice. Teaser tap events are
        /// attached only when a teaser is active. The theme is applied right away rather than
        /// waiting for the first change.
        /// </summary>
        private void AttachDismissEvents()
        {
            this.DetachDismissEvents();

            this.mapObjectTapListener = new WeakEventListener<AdService, object, MapObjectTappedEventArgs>(this);
            this.mapObjectTapListener.OnEventAction = (i, s, e) => i.OnMapObjectTap();
            this.map.ObjectTap += this.mapObjectTapListener.OnEvent;

            if (this.MapTeaser != null)
            {
                this.teaserActionTapListener = new WeakEventListener<AdService, object, EventArgs>(this);
                this.teaserActionTapListener.OnEventAction = (i, s, e) => i.OnActionTap();
                this.MapTeaser.ActionTap += this.teaserActionTapListener.OnEvent;

                this.teaserTapListener = new WeakEventListener<AdService, object, EventArgs>(this);
                this.teaserTapListener.OnEventAction = (i, s, e) => i.OnTeaserTap();
                this.MapTeaser.TeaserTap += this.teaserTapListener.OnEvent;
            }

            this.themeListener = new WeakEventListener<AdService, object, EventArgs>(this);
            this.themeListener.OnEventAction = (i, s, e) => i.OnMapThemeChanged();
            this.map.ThemeChanged += this.themeListener.OnEvent;

            this.UpdateTheme();

            this.mapHoldListener = new WeakEventListener<AdService, object, MapGestureEventArgs>(this);
            this.mapHoldListener.OnEventAction = (i, s, e) => i.OnMapHold();
            this.map.Hold += this.mapHoldListener.OnEvent;

            this.headsUpListenerListener = new WeakEventListener<AdService, object, EventArgs>(this);
            this.headsUpListenerListener.OnEventAction = (i, s, e) => i.OnMapHeadsUpModeChanged();
            this.map.IsHeadsUpChanged += this.headsUpListenerListener.OnEvent;

            this.viewPortListener = new WeakEventListener<AdService, object, EventArgs>(this);
            this.viewPortListener.OnEventAction = (i, s, e) => i.OnMapViewportChanged();
            // Zoom and center changes share one listener, which rechecks whether the ad is still
            // within bounds.
            this.map.ZoomLevelChanged += this.viewPortListener.OnEvent;
            this.map.CenterChanged += this.viewPortListener.OnEvent;

            this.mapOptionsListener = new WeakEventListener<AdService, object, NavigationEventArgs>(this);
            this.mapOptionsListener.OnEventAction = (i, s, e) => i.OnMapOptionsNavigated(e);
            this.map.MapOptionsPageNavigated += this.mapOptionsListener.OnEvent;

            this.infoBubbleOpenStateChangingListener = new WeakEventListener<AdService, object, InfoBubbleStatusEventArgs>(this);
            this.infoBubbleOpenStateChangingListener.OnEventAction = (i, s, e) => i.OnInfoBubbleOpenStateChanging(e);
            this.map.InfoBubbleOpenStateChanging += this.infoBubbleOpenStateChangingListener.OnEvent;

            // While an info bubble is open, a tap on the bubble closes the teaser. Otherwise a map
            // tap does. OnInfoBubbleOpenStateChanging later swaps the map-tap subscription as the
            // bubble opens or closes.
            if (this.map.IsInfoBubbleOpen)
            {
                this.infoBubbleTapListener = new WeakEventListener<AdService, object, InfoBubbleTapEventArgs>(this);
                this.infoBubbleTapListener.OnEventAction = (i, s, e) => i.OnInfoBubbleTap();
                this.map.InfoBubbleTap += this.infoBubbleTapListener.OnEvent;
            }
            else
            {
                this.AttachMapTapEvent();
            }

            this.appNavigatedListener = new WeakEventListener<AdService, object, NavigationEventArgs>(this);
            this.appNavigatedListener.OnEventAction = (i, s, e) => i.OnAppNavigated(e);
            App.Current.GetRootFrame().Navigated += this.appNavigatedListener.OnEvent;
        }

        private void DetachInfoBubbleChangingEvent()
        {
            if (this.infoBubbleOpenStateChangingListener != null)
            {
                this.map.InfoBubbleOpenStateChanging -= this.infoBubbleOpenStateChangingListener.OnEvent;
            }
        }

        /// <summary>
        /// Detaches first, so a bubble closing repeatedly cannot stack handlers.
        /// </summary>
        private void AttachMapTapEvent()
        {
            this.DetachMapTapEvent();

            this.mapTapListener = new WeakEventListener<AdService, object, MapGestureEventArgs>(this);
            this.mapTapListener.OnEventAction = (i, s, e) => i.OnMapTap();
            this.map.Tap += this.mapTapListener.OnEvent;
        }

        private void DetachMapTapEvent()
        {
            if (this.mapTapListener != null)
            {
                this.map.Tap -= this.mapTapListener.OnEvent;
            }
        }

        /// <summary>
        /// The listener fields are not cleared. Teaser listeners are removed only while MapTeaser
        /// is still set, so callers must detach before dropping the teaser.
        /// </summary>
        private void DetachDismissEvents()
        {
            if (this.mapObjectTapListener != null)
            {
                this.map.ObjectTap -= this.mapObjectTapListener.OnEvent;
            }

            if (this.MapTeaser != null)
            {
                if (this.teaserActionTapListener != null)
                {
                    this.MapTeaser.ActionTap -= this.teaserActionTapListener.OnEvent;
                }
                if (this.teaserTapListener != null)
                {
                    this.MapTeaser.TeaserTap -= this.teaserTapListener.OnEvent;
                }
            }

            if (this.themeListener != null)
            {
                this.map.ThemeChanged -= this.themeListener.OnEvent;
            }

            this.DetachMapTapEvent();
            if (this.mapHoldListener != null)
            {
                this.map.Hold -= this.mapHoldListener.OnEvent;
            }

            if (this.headsUpListenerListener != null)
            {
                this.map.IsHeadsUpChanged -= this.headsUpListenerListener.OnEvent;
            }

            if (this.mapOptionsListener != null)
            {
                this.map.MapOptionsPageNavigated -= this.mapOptionsListener.OnEvent;
            }

            if (this.viewPortListener != null)
            {
                this.map.ZoomLevelChanged -= this.viewPortListener.OnEvent;
                this.map.CenterChanged -= this.viewPortListener.OnEvent;
            }

            this.DetachInfoBubbleChangingEvent();

            if (this.infoBubbleTapListener != null)
            {
                this.map.InfoBubbleTap -= this.infoBubbleTapListener.OnEvent;
            }

            if (this.appNavigatedListener != null)
            {
                App.Current.GetRootFrame().Navigated -= this.appNavigatedListener.OnEvent;
            }
        }

        /// <summary>
        /// Closes the teaser once the ad leaves the trimmed viewport. Scrolling back does not
        /// reopen it.
        /// </summary>
        private void OnMapViewportChanged()
        {
            if (this.CurrentAd == null)
            {
                return;
            }

            if (!this.IsAdWithinBounds(this.CurrentAd))
            {
                this.CloseMapTeaser();
            }
        }

        /// <summary>
        /// Hides the teaser for the map options page and shows it for any other page. Hiding keeps
        /// the subscriptions, so the teaser can come back.
        /// </summary>
        private void OnMapOptionsNavigated(NavigationEventArgs args)
        {
            if (args.Uri.OriginalString.Equals("/CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml"))
            {
                this.HideMapTeaser();
            }
            else
            {
                this.ShowMapTeaser();
            }
        }

        private void OnMapTap()
        {
            this.CloseMapTeaser();
        }

        private void OnMapHold()
        {
            this.CloseMapTeaser();
        }

        private void OnMapThemeChanged()
        {
            this.UpdateTheme();
        }

        private void OnMapHeadsUpModeChanged()
        {
            this.CloseMapTeaser();
        }

        /// <summary>
        /// Night or hybrid map themes give the night teaser style. Every other theme gives the day
        /// style.
        /// </summary>
        private void UpdateTheme()
        {
            if (this.MapTeaser != null)
            {
                this.MapTeaser.Theme = (this.map.Theme.HasFlag(ThemeType.Night) || this.map.Theme.HasFlag(ThemeType.Hybrid)) ? MapTeaserTheme.Night : MapTeaserTheme.Day;
            }
        }

        private void OnMapObjectTap()
        {
            this.CloseMapTeaser();
        }

        /// <summary>
        /// While an info bubble opens, map taps stop closing the teaser. When it closes, the
        /// map-tap subscription is restored.
        /// </summary>
        private void OnInfoBubbleOpenStateChanging(InfoBubbleStatusEventArgs args)
        {
            if (args.Action == InfoBubbleStatusEventArgs.Status.Opening)
            {
                this.DetachMapTapEvent();
            }
            else if (args.Action == InfoBubbleStatusEventArgs.Status.Closing)
            {
                this.AttachMapTapEvent();
            }
        }

        private void OnInfoBubbleTap()
        {
            this.CloseMapTeaser();
        }

        private void OnTeaserTap()
        {
            this.HandleTeaserTap(AnalyticsService.EntryPoint.MapTeaser);
        }

        /// <summary>
        /// Runs the action built in ShowAdAsync, tagged with the map teaser as its placement.
        /// </summary>
        private void OnActionTap()
        {
            this.adAction.Execute(AdActionPlacement.MapTeaser);
        }

        /// <summary>
        /// Hides the teaser only on a new navigation to the directions page. Back or forward
        /// navigation to that page leaves it as it is.
        /// </summary>
        private void OnAppNavigated(NavigationEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            if (args.Uri.OriginalString.Equals("/CydeNo;component/UIProcess/DirectionsPage.xaml") && args.NavigationMode == NavigationMode.New)
            {
                HideMapTeaser();
            }
        }

        private void CreateMapTeaser()
        {
            if (this.MapTeaser != null)
            {
                return;
            }
            this.MapTeaser = this.cachedMapTeaser;
        }

        /// <summary>
        /// Events are detached while MapTeaser is still set, so the teaser tap handlers can be
        /// removed. Hiding before the reference is cleared restores the system tray.
        /// </summary>
        private void CloseMapTeaser()
        {
            if (this.MapTeaser == null)
            {
                return;
            }
            this.DetachDismissEvents();

            this.HideMapTeaser();

            this.MapTeaser = null;
        }

        /// <summary>
        /// Returns false when the ad is out of bounds or the teaser could not be filled. When
        /// showing is allowed, the impression is sent directly and the owed flag is cleared.
        /// Otherwise the flag stays for PreventTeaserShow to handle later.
        /// </summary>
        private async Task<bool> ShowMapTeaserAdAsync(TeaserOfferResponse offer, AdAction action)
        {
            // No inner region
            if (!this.IsAdWithinBounds(offer))
            {
                return false;
            }

            var successfully = await this.UpdateMapTeaser(offer, action);
            if (!successfully)
            {
                return false;
            }
            if (!PreventTeaserShow)
            {
                this.ShowMapTeaser();
                if (offer != null && offer.Track != null && offer.Track.Impression != null)
                {
                    this.SendTracking(offer.Track.Impression);
                }
                this.ImpressionTrackingToSend = false;
            }
            return true;
        }

        /// <summary>
        /// The system tray is hidden while the teaser is visible. The guard keeps repeated calls
        /// from toggling it again.
        /// </summary>
        private void ShowMapTeaser()
        {
            if (this.MapTeaser == null || this.MapTeaser.IsVisible)
            {
                return;
            }

            SystemTray.IsVisible = false;
            this.MapTeaser.IsVisible = true;
        }

        private void HideMapTeaser()
        {
            if (this.MapTeaser == null || !this.MapTeaser.IsVisible)
            {
                return;
            }

            SystemTray.IsVisible = true;
            this.MapTeaser.IsVisible = false;
        }

        /// <summary>
        /// Returns false and leaves the teaser untouched when no teaser is active or the icon
        /// cannot be loaded. The texts and icon are assigned only after the icon has loaded.
        /// </summary>
        private async Task<bool> UpdateMapTeaser(TeaserOfferResponse offer, AdAction action)
        {
            if (this.MapTeaser == null)
            {
                return false;
            }
            var icon = await this.GetAdMarkerIcon(offer);
            if (icon == null)
            {
                return false;
            }

            this.MapTeaser.Title = offer.Header.BusinessName;
            this.MapTeaser.MainText = offer.Header.MainMessageText;
            this.MapTeaser.Provider = offer.Provider.Attribution;
            this.MapTeaser.ActionType = action.ActionType;
            this.MapTeaser.AdIconSource = icon;
            return true;
        }

        /// <summary>
        /// Fires a GET request and ignores the response: no completion handler is attached, and the
        /// result is dropped. An empty URI does nothing, and a malformed one throws inside the try
        /// and is swallowed.
        /// </summary>
        private void SendTracking(string trackingUri)
        {
            try
            {
                if (String.IsNullOrEmpty(trackingUri))
                {
                    return;
                }

                var uri = new Uri(trackingUri);
                var client = new WebClient();
                client.DownloadStringAsync(uri);
            }
            catch (Exception)
            {
                // We cannot really do much here except the retrying. But in the past we have decided to throttle such 
                // occurances, not least because it could potentially cause a feedback loop, if the particular reason for 
                // the error does not resolve on its own, or if the error is caused by some trigger in the app.
                //
                // In addition to potentially flooding the server queues, the retries may cause inconsistent behaviour with the app state
                // (such as registering multiple campaign starts, de facto).
            }
        }
    }
}
