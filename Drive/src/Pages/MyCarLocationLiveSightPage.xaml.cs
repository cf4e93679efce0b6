/*
 * Shows the user's saved car location in LiveSight. The constructor adds a map to the layout,
 * loads the stored car location model and adds a layer. It places the car marker on that layer
 * when a location exists, then turns LiveSight on with the car texture provider. A LiveSight
 * double-click and the hardware Back key both lead to back navigation, and removal from the
 * journal hides LiveSight and disposes the map.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.ComponentModel;

namespace Drive.Pages
{
    using Converters;
    using Drive.Common.Assets.i18n;
    using Drive.Controls;
    using Drive.Entities;
    using Drive.FrameworkExtensions;
    using Drive.Pages.Interfaces;
    using Drive.Services;
    using CydeNo.OneWorld;
    using System.Device.Location;
    using Drive.Services.Interfaces;

    public partial class MyCarLocationLiveSightPage : ApplicationPage, IMyCarLocationLiveSightPage
    {
        private readonly MapControl _map;
        public MapControl Map { get { return _map; } }

        private readonly Layer _layer;
        private readonly MyCarLocationModel _model;

        public MyCarLocationLiveSightPage()
        {
            InitializeComponent();

            _map = new MapControl(new OneWorldLocationSource());
            this.LayoutRoot.Children.Add(_map);

            // The model is loaded before AddCarMarker runs, which reads its CarLocation.
            this._model = this.GetCarLocationModel();

            this._layer = new Layer();
            Map.Layers.Add(_layer);

            Map.Center = ApplicationContext.Services.Positioning.Position;
            // The layer must already be in place, since the marker is added to it.
            this.AddCarMarker();

            Map.LiveSight.IsVisibleChanging += OnLiveSightVisibleChanging;
            Map.LiveSight.ActivationAnimation = ActivationAnimation.Rotate;
            Map.LiveSight.TextureProvider = new CarLsTextureProvider();
            Map.LiveSight.IsPauseSceneEnabled = false;
            Map.LiveSight.IsVisible = true;
        }

        private MyCarLocationModel GetCarLocationModel()
        {
            var store = new MyCarLocationStore();
            return store.GetCarLocationModel();
        }

        private void AddCarMarker()
        {
            // No model or no stored location means no marker; LiveSight still opens.
            if (this._model == null ||
                this._model.CarLocation == null)
            {
                return;
            }

            var location = this._model.CarLocation;
            this.AddCarMarker(location);
        }

        private void OnLiveSightVisibleChanging(object sender, LiveSightIsVisibleEventArgs e)
        {
            // A double-click is turned from a LiveSight toggle into leaving the page: the change
            // is cancelled and the page goes back when it can.
            if (e.Reason.HasValue && e.Reason == LiveSightChangeReason.AppLiveSightDoubleClick)
            {
                e.Cancel = true;
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            this.StopLiveSight();
            // Default Back handling is cancelled so that LiveSight is hidden first and navigation
            // is done here; with no back entry, the press leaves the page in place.
            e.Cancel = true;

            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            base.OnRemovedFromJournal(e);
            this.StopLiveSight();
            this.Map.Dispose();
        }

        private void StopLiveSight()
        {
            Map.LiveSight.ActivationAnimation = ActivationAnimation.None;
            Map.LiveSight.IsVisible = false;
        }

        private void AddCarMarker(GeoCoordinate location)
        {
            // The 48 by 48 image serves the map marker and, through the reused MarkerImage, the
            // tilted-down LiveSight view; the tilted-up view gets a second image from the same
            // resource at the texture icon size.
            var image = new RasterImageData(new Size(48, 48));
             image.SetDataAsync(new AppResourceImageDataProvider(new Uri("/Drive;component/Assets/Images/MyCarLocation/livesight_carlocation.png", UriKind.Relative)));

             var marker = new BubbleMarker 
             {
                 Location = location,
                 Title = StringResources.wp_drive_myCarLocation_yourCar_e1c,
                 MarkerImage = new MarkerImage {
                     ImageData = image
                 }
             };

             var size = new System.Windows.Size(Texture.IconWidth, Texture.IconHeight);
             var image2 = new RasterImageData(size) { Size = size };
             image2.SetDataAsync(new AppResourceImageDataProvider(new Uri("/Drive;component/Assets/Images/MyCarLocation/livesight_carlocation.png", UriKind.Relative)));
             marker.LiveSightImages.TiltedUpImage = new MarkerImage { ImageData = image2 };
             marker.LiveSightImages.TiltedDownImage = marker.MarkerImage;

             this._layer.MapObjects.Add(marker);
        }
    }
}
