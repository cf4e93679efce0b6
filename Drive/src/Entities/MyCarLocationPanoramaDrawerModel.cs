using System.ComponentModel;
using System.Windows;

namespace Drive.Entities
{
    /// <summary>
    /// What the my-car-location drawer shows: address, distance to the car, the pin-to-start item and
    /// the chevron; raises PropertyChanged so the drawer follows.
    /// </summary>
    public class MyCarLocationPanoramaDrawerModel : INotifyPropertyChanged
    {
        private string address;
        private string distance;
        private string pinToStartTitle;
        private string pinToStartSubTitle;
        private string chevronPath;
        private bool enabled;
        private Visibility reverseGeocoding = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Address
        {
            get { return address; }
            set { address = value; OnPropertyChanged("Address"); }
        }

        public string Distance
        {
            get { return distance; }
            set { distance = value; OnPropertyChanged("Distance"); }
        }

        public string PinToStartTitle
        {
            get { return pinToStartTitle; }
            set { pinToStartTitle = value; OnPropertyChanged("PinToStartTitle"); }
        }

        public string PinToStartSubTitle
        {
            get { return pinToStartSubTitle; }
            set { pinToStartSubTitle = value; OnPropertyChanged("PinToStartSubTitle"); }
        }

        public string ChevronPath
        {
            get { return chevronPath; }
            set { chevronPath = value; OnPropertyChanged("ChevronPath"); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; OnPropertyChanged("Enabled"); }
        }

        /// <summary>
        /// Visible while the car's address is being looked up.
        /// </summary>
        public Visibility ReverseGeocoding
        {
            get { return reverseGeocoding; }
            set { reverseGeocoding = value; OnPropertyChanged("ReverseGeocoding"); }
        }

        /// <summary>
        /// Without a GPS fix the distance to the car is unknown, so it is cleared.
        /// </summary>
        public void RefreshPositioningStatus()
        {
            if (!ApplicationContext.Services.Positioning.GpsReady)
                Distance = string.Empty;
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
