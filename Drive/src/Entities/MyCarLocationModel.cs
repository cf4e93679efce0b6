using System;
using System.ComponentModel;
using System.Device.Location;

namespace Drive.Entities
{
    /// <summary>
    /// Where the car was parked, saved as XML by MyCarLocationStore; raises PropertyChanged so the
    /// pages follow edits.
    /// </summary>
    public class MyCarLocationModel : INotifyPropertyChanged
    {
        private GeoCoordinate carLocation;
        private string carAddress;
        private string carNote;
        private DateTime? lastUpdated;

        public event PropertyChangedEventHandler PropertyChanged;

        public GeoCoordinate CarLocation
        {
            get { return carLocation; }
            set { carLocation = value; OnPropertyChanged("CarLocation"); }
        }

        public string CarAddress
        {
            get { return carAddress; }
            set { carAddress = value; OnPropertyChanged("CarAddress"); }
        }

        public string CarNote
        {
            get { return carNote; }
            set { carNote = value; OnPropertyChanged("CarNote"); }
        }

        public DateTime? LastUpdated
        {
            get { return lastUpdated; }
            set { lastUpdated = value; OnPropertyChanged("LastUpdated"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
