/*
 * Shows whether it is daylight now at a coordinate the user types, on a debug page. On navigation,
 * empty latitude and longitude boxes are filled from the presenter. The recalculate button fills
 * empty boxes with zero. Both paths then parse the boxes and show the answer for the current UTC
 * time.
 */
namespace Drive.Pages.Debug
{
    using System;
    using System.Device.Location;
    using System.Windows;
    using System.Windows.Navigation;
    using Drive.FrameworkExtensions;
    using Drive.Pages.Debug.Interfaces;
    using Drive.Presenters.Pages;
    using Drive.Presenters.Pages.Interfaces;
    using Drive.Services;

    public partial class DaylightInfoPage : ApplicationPage, IDaylightInfoPage
    {
        private IDaylightInfoPagePresenter presenter;

        public DaylightInfoPage()
        {
            this.InitializeComponent();

            this.presenter = new DaylightInfoPagePresenter(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Only empty or whitespace boxes are filled, so values typed before leaving the page
            // survive a return.
            if (string.IsNullOrWhiteSpace(this.Latitude.Text))
            {
                this.Latitude.Text = this.presenter.Latitude;
            }
            if (string.IsNullOrWhiteSpace(this.Longitude.Text))
            {
                this.Longitude.Text = this.presenter.Longitude;
            }

            this.UpdateDaylightInfo();
        }

        private void OnReCalculateClicked(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.Latitude.Text))
            {
                // With both boxes blank, the point 0, 0 is used.
                this.Latitude.Text = "0.0";
            }
            if (string.IsNullOrWhiteSpace(this.Longitude.Text))
            {
                this.Longitude.Text = "0.0";
            }

            this.UpdateDaylightInfo();
        }

        /// <summary>
        /// Non-numeric text in either field leaves the shown answer as it was.
        /// </summary>
        private void UpdateDaylightInfo()
        {
            double latitude;
            double longitude;
            if (!double.TryParse(this.Latitude.Text, out latitude) || !double.TryParse(this.Longitude.Text, out longitude))
            {
                return;
            }
            // GeoCoordinate throws for a latitude outside -90 to 90 or a longitude outside -180 to
            // 180.
            this.DaylightInfoText.Text = "Daylight: " + DaylightInfoService.HasDaylight(DateTime.UtcNow, new GeoCoordinate(latitude, longitude));
        }
    }
}
