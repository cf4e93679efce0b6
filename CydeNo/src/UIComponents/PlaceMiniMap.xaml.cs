/*
 * Renders a small map tile for a place search result with a pin icon that flips between a normal
 * and a favorite look. When Result is set, OnResultChanged detaches from the old result, loads
 * icons through AssignIcons and, only while the tile is still collapsed, asks MapImage for a
 * 173x173 image whose ResultReturned event feeds SetMiniMapSource and raises Completed. Favorite
 * changes reported by ScbeService and property changes on the result both go through UpdateIcons,
 * which stores an InternalIconState and either switches the projections at once or flips them
 * after a 200 ms timer. Dispose detaches every handler and resets the state to None.
 */
using System;
using System.Device.Location;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CydeNo.OneWorld;
using CydeNo.Services;
using Entities = CydeNo.Services.Entities;

namespace CydeNo.UIComponents
{
    public partial class PlaceMiniMap : IDisposable
    {
        /// <summary>
        /// Inset used by RepositionAreaFavoriteIcon to place the area favorite badge off the
        /// top-right corner.
        /// </summary>
        internal const int AreaFavoriteImageMargin = 4;
        /// <summary>
        /// Width and height given to the favorite image when the result is an area rather than a
        /// point.
        /// </summary>
        internal const int AreaFavoriteIconSize = 38;
        internal const int RealFavoriteIconSize = 60;

        /// <summary>
        /// Setting Result triggers OnResultChanged, which starts icon loading and the map render.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(Entities.Place.SearchResult), typeof(PlaceMiniMap), new PropertyMetadata(OnResultChanged));

        public static readonly DependencyProperty MiniMapDefaultProperty = DependencyProperty.Register("MiniMapDefault"
            , typeof(Uri), typeof(PlaceMiniMap), new PropertyMetadata(default(Uri)));

        /// <summary>
        /// Any change to the icon, including to null, makes MiniMapIconImage visible through
        /// OnMiniMapIconChanged.
        /// </summary>
        public static readonly DependencyProperty MiniMapIconProperty = DependencyProperty.Register("MiniMapIcon"
            , typeof(BitmapImage), typeof(PlaceMiniMap), new PropertyMetadata(null, OnMiniMapIconChanged));

        /// <summary>
        /// Any change makes MiniMapFavoriteIconImage visible through PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty MiniMapFavoriteIconProperty = DependencyProperty.Register("MiniMapFavoriteIcon"
            , typeof(BitmapImage), typeof(PlaceMiniMap), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Pin icon size, exposed to the view through MiniMapIconWidth and MiniMapIconHeight and
        /// used to offset the rendered pin.
        /// </summary>
        internal static readonly double IconWidth = 50;
        internal static readonly double IconHeight = 71.875;
        /// <summary>
        /// Size passed to every MapImage.CreateImage call.
        /// </summary>
        private static readonly Size MiniMapSize = new Size(173, 173);
        private readonly MapImage mapIconCreator;
        /// <summary>
        /// Delays the flip storyboard so AnimateIcon's starting pose is applied before the
        /// animation begins.
        /// </summary>
        private readonly DispatcherTimer iconAnimationDelayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        /// <summary>
        /// Set while a map render is pending and cleared in OnMapIconCreatorResultReturned, so a
        /// second Result change cannot start another render.
        /// </summary>
        private bool mapCreatorBusy;
        /// <summary>
        /// Starts as None, so the first UpdateIcons call always applies a pose; Dispose resets it
        /// to None.
        /// </summary>
        private InternalIconState iconState;

        public PlaceMiniMap()
        {
            this.InitializeComponent();

            this.MiniMapDefault = new Uri("/CydeNo;component/Images/map.background.tile.png", UriKind.Relative);

            this.mapIconCreator = new MapImage();
            this.BindEvents();
        }

        public event EventHandler Completed;

        public Entities.Place.SearchResult Result
        {
            get
            {
                return (Entities.Place.SearchResult)this.GetValue(ResultProperty);
            }

            set
            {
                this.SetValue(ResultProperty, value);
            }
        }

        public Uri MiniMapDefault
        {
            get
            {
                return (Uri)this.GetValue(MiniMapDefaultProperty);
            }

            private set
            {
                this.SetValue(MiniMapDefaultProperty, value);
            }
        }

        public BitmapImage MiniMapIcon
        {
            get
            {
                return (BitmapImage)this.GetValue(MiniMapIconProperty);
            }

            private set
            {
                this.SetValue(MiniMapIconProperty, value);
            }
        }

        public BitmapImage MiniMapFavoriteIcon
        {
            get
            {
                return (BitmapImage)this.GetValue(MiniMapFavoriteIconProperty);
            }

            private set
            {
                this.SetValue(MiniMapFavoriteIconProperty, value);
            }
        }

        public double MiniMapIconHeight
        {
            get
            {
                return IconHeight;
            }
        }

        public double MiniMapIconWidth
        {
            get
            {
                return IconWidth;
            }
        }

        /// <summary>
        /// True for point places; area places, which have a valid bounding box, use the corner
        /// badge and overlay instead of a pin.
        /// </summary>
        private bool ShowPoiIcon
        {
            get
            {
                return this.Result == null || !this.Result.IsBoundingBoxValid;
            }
        }

        public void Dispose()
        {
            // Detaches timer, service and result handlers before the creator is disposed.
            this.UnbindEvents();
            this.mapIconCreator.ResultReturned -= this.OnMapIconCreatorResultReturned;
            this.mapIconCreator.Dispose();
            this.iconState = InternalIconState.None;
        }

        public void RefreshIcon()
        {
            this.UpdateIcons(false);
        }

        private static void OnMiniMapIconChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var sme = (PlaceMiniMap)sender;
            sme.MiniMapIconImage.Visibility = Visibility.Visible;
        }

        private static void PropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var sme = (PlaceMiniMap)sender;
            sme.MiniMapFavoriteIconImage.Visibility = Visibility.Visible;
        }

        private static async void OnResultChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var miniMap = sender as PlaceMiniMap;
            var result = e.NewValue as Entities.Place.SearchResult;
            var oldResult = e.OldValue as Entities.Place.SearchResult;
            // The old result must lose this handler, or its later property changes would still
            // reload icons here.
            if (miniMap != null && oldResult != null)
            {
                oldResult.PropertyChanged -= miniMap.OnResultPropertyChanged;
            }

            // A result with neither a location nor a bounding box has nothing to draw, so the
            // previous tile stays as it is.
            if (miniMap == null || result == null
                || (result.Location == null && result.BoundingBox == null))
            {
                return;
            }

            miniMap.BindResult();
            await miniMap.AssignIcons(result).ConfigureAwait(true);
            
            // Once SetMiniMapSource has made the tile visible, later results no longer request a
            // new map image; only the icons update.
            if (miniMap.MapTile.Visibility != Visibility.Collapsed || miniMap.mapIconCreator == null || miniMap.mapCreatorBusy)
            {
                return;
            }

            miniMap.mapCreatorBusy = true;
            // Removing before adding keeps exactly one subscription even if an earlier render
            // never returned.
            miniMap.mapIconCreator.ResultReturned -= miniMap.OnMapIconCreatorResultReturned;
            miniMap.mapIconCreator.ResultReturned += miniMap.OnMapIconCreatorResultReturned;

            // Venues are rendered through the map control with their venue data, areas by their
            // bounding box, and other places centered on their location at the default zoom.
            if (result.IsVenue)
            {
                miniMap.mapIconCreator.CreateImage(MiniMapSize, ThemeType.Dark, new Point(), result.BoundingBox, new OneWorld.Venue.ViewModels.VenueObject
                {
                    Id = result.Id,
                    Location = result.Location,
                    Title = result.Title,
                    VenueData = result.VenueData
                }, (MapControl)MapService.Current.MapControl);
            }
            else if (result.IsBoundingBoxValid)
            {
                miniMap.mapIconCreator.CreateImage(MiniMapSize, result.BoundingBox);
            }
            else
            {
                // Shifts the rendered point so the pin's anchor lands on the map center; for
                // example an origin Y of 0.5 gives 35.9375 - 35.9375 = 0, and an origin Y of 1
                // gives 35.9375.
                var actualIconRenderOrigin = new Point
                {
                    X = 0,
                    Y = IconHeight / 2 - (IconHeight - PlacesIconHelper.DefaultIconRenderOrigin.Y * IconHeight)
                };

                miniMap.mapIconCreator.CreateImage(MiniMapSize, result.Location, (int)Application.Current.Resources["CydeNo.OneWorld.MapDefaultZoom"], ThemeType.Dark, actualIconRenderOrigin);
            }
        }

        private void BindEvents()
        {
            // Unbinding first means repeated calls never stack duplicate handlers.
            this.UnbindEvents();

            // Favorite events are subscribed only if the service exists when this runs.
            if (Services.ScbeService.Current != null)
            {
                Services.ScbeService.Current.FavoriteAdded += this.OnFavoriteStatusChanged;
                Services.ScbeService.Current.FavoriteRemoved += this.OnFavoriteStatusChanged;
            }

            this.iconAnimationDelayTimer.Tick += this.OnIconAnimationDelayTimerTick;
        }

        private void UnbindEvents()
        {
            this.iconAnimationDelayTimer.Tick -= this.OnIconAnimationDelayTimerTick;
            this.iconAnimationDelayTimer.SafeStop();

            if (Services.ScbeService.Current != null)
            {
                Services.ScbeService.Current.FavoriteAdded -= this.OnFavoriteStatusChanged;
                Services.ScbeService.Current.FavoriteRemoved -= this.OnFavoriteStatusChanged;
            }

            if (this.Result != null)
            {
                this.Result.PropertyChanged -= this.OnResultPropertyChanged;
            }
        }

        private void OnFavoriteStatusChanged(object sender, ScbeResultArgs e)
        {
            var result = e.Data as Entities.Place.SearchResult;
            // Events for other results, and failed requests, are ignored; the match uses the
            // result's Equals.
            if (!e.Failed && result != null && result.Equals(this.Result))
            {
                switch (e.RequestType)
                {
                    // An actual add or remove flips the icon with animation.
                    case CommunicationRequestType.FavoriteAdded:
                    case CommunicationRequestType.FavoriteRemoved:
                        this.UpdateIcons(true);
                        return;
                    // A plain existence check only confirms state, so the icon switches without
                    // animation.
                    case CommunicationRequestType.FavoriteExists:
                        break;
                    default:
                        return;
                }

                this.UpdateIcons(false);
            }
        }

        private void BindResult()
        {
            if (this.Result == null)
            {
                return;
            }

            // Detach-then-attach keeps a single subscription when BindResult runs again for the
            // same result.
            this.Result.PropertyChanged -= this.OnResultPropertyChanged;
            this.Result.PropertyChanged += this.OnResultPropertyChanged;
        }

        private async void OnResultPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only these properties change which icons are chosen; favorite changes arrive
                // through OnFavoriteStatusChanged.
                case "Categories":
                case "IsPrimePlace":
                    await this.AssignIcons(this.Result).ConfigureAwait(true);
                    break;
            }
        }

        private async Task AssignIcons(Entities.Place.SearchResult result)
        {
            if (result != null)
            {
                if (!result.IsBoundingBoxValid)
                {
                    // If loading either icon throws, the exception is swallowed and UpdateIcons is
                    // skipped, leaving any icons already assigned.
                    try
                    {
                        this.MiniMapIcon = await result.GetMapIcon(false).ConfigureAwait(true);
                        this.MiniMapFavoriteIcon = await result.GetFavoriteIcon().ConfigureAwait(true);
                        this.UpdateIcons(false);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Areas show no pin; the favorite image becomes the fixed area badge and the
                    // overlay is shown, with its opacity set by the icon state.
                    this.MiniMapIcon = null;
                    this.MiniMapFavoriteIcon = new BitmapImage(new Uri("/CydeNo;component/Images/maptile.favorites_area.png", UriKind.Relative));
                    this.RepositionAreaFavoriteIcon();
                    this.MiniMapFavoriteIconOverlay.Visibility = Visibility.Visible;
                }
            }
        }

        private void RepositionAreaFavoriteIcon()
        {
            this.MiniMapFavoriteIconImage.Width = AreaFavoriteIconSize;
            this.MiniMapFavoriteIconImage.Height = AreaFavoriteIconSize;
            this.MiniMapFavoriteIconImage.HorizontalAlignment = HorizontalAlignment.Right;
            this.MiniMapFavoriteIconImage.VerticalAlignment = VerticalAlignment.Top;
            this.MiniMapFavoriteIconImage.Margin = new Thickness(AreaFavoriteImageMargin);
        }

        private void SetMiniMapSource(WriteableBitmap map, bool isFallbackImage)
        {
            // On a fallback image the existing Source is kept, yet the tile is still shown and
            // Completed still fires.
            if (!isFallbackImage)
            {
                this.MapTile.Source = map;
            }
            this.MapTile.Visibility = Visibility.Visible;
            this.MapTile.Opacity = 1.0;

            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }

        private void UpdateIcons(bool animate)
        {
            // Favorite only when a result exists and reports IsFavorite; otherwise Normal.
            var state = (this.Result != null && this.Result.IsFavorite) ? InternalIconState.Favorite : InternalIconState.Normal;
            // Skipping an unchanged state avoids restarting a flip for duplicate notifications.
            if (this.iconState == state)
            {
                return;
            }

            this.iconState = state;
            if (animate)
            {
                this.AnimateIcon();
            }
            else
            {
                this.SwitchIcon();
            }
        }

        private void SwitchIcon()
        {
            this.iconAnimationDelayTimer.SafeStop();
            // A projection at 90 degrees is edge-on and so hidden; favorite shows the favorite
            // face and, for areas only, a 0.2 overlay.
            if (this.iconState == InternalIconState.Favorite)
            {
                this.IconProjection.RotationY = 90;
                this.FavoriteIconProjection.RotationY = 0;
                if (!this.ShowPoiIcon)
                {
                    this.MiniMapFavoriteIconOverlay.Opacity = 0.2;
                }
            }
            else
            {
                this.IconProjection.RotationY = 0;
                this.FavoriteIconProjection.RotationY = -90;
                this.MiniMapFavoriteIconOverlay.Opacity = 0;
            }
        }

        private void AnimateIcon()
        {
            // With neither image visible there is nothing to animate, so the final pose is applied
            // directly.
            if (this.MiniMapIconImage.Visibility == Visibility.Visible || this.MiniMapFavoriteIconImage.Visibility == Visibility.Visible)
            {
                this.iconAnimationDelayTimer.SafeStop();
                this.FlipIconToFavorite.Stop();
                this.FlipFavoriteToIcon.Stop();

                // Sets the opposite of the target pose, so the storyboard started by the timer
                // begins from the previous look.
                if (this.iconState == InternalIconState.Favorite)
                {
                    this.IconProjection.RotationY = 0;
                    this.FavoriteIconProjection.RotationY = -90;
                    if (!this.ShowPoiIcon)
                    {
                        this.MiniMapFavoriteIconOverlay.Opacity = 0;
                    }
                }
                else
                {
                    this.IconProjection.RotationY = 90;
                    this.FavoriteIconProjection.RotationY = 0;
                    this.MiniMapFavoriteIconOverlay.Opacity = 0.2;
                }

                this.iconAnimationDelayTimer.SafeStart();
            }
            else
            {
                this.SwitchIcon();
            }
        }

        private void OnMapIconCreatorResultReturned(object sender, MapImageEventArgs args)
        {
            // Clearing the flag and the handler lets the next Result change request a new render.
            this.mapCreatorBusy = false;
            this.mapIconCreator.ResultReturned -= this.OnMapIconCreatorResultReturned;
            this.SetMiniMapSource(args.MapImage, args.IsFallbackImage);
        }

        private void OnIconAnimationDelayTimerTick(object sender, EventArgs eventArgs)
        {
            this.iconAnimationDelayTimer.SafeStop();
            // Starts the storyboard named for the target state set by AnimateIcon.
            if (this.iconState == InternalIconState.Favorite)
            {
                this.FlipIconToFavorite.Begin();
            }
            else
            {
                this.FlipFavoriteToIcon.Begin();
            }
        }

        private enum InternalIconState
        {
            None,
            Normal,
            Favorite
        }
    }
}
