using System.ComponentModel;
using System.Windows.Media.Imaging;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// What the list teaser shows: the offer, its icon and the advertised place with its distance
    /// from the user.
    /// </summary>
    public class ListTeaserContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TeaserOfferResponse Advertisement { get; private set; }

        public BitmapSource Icon { get; private set; }

        public SearchResult Place { get; private set; }

        public void Update(TeaserOfferResponse advertisement, BitmapSource icon)
        {
            Advertisement = advertisement;
            Icon = icon;
            var header = advertisement != null ? advertisement.Header : null;
            Place = header == null ? null : new SearchResult
            {
                Id = header.PlaceId,
                Title = header.BusinessName,
                Location = header.Location != null && header.Location.Position != null ? header.Location.Position.ToGeoCoorindate() : null
            };
            UpdateDistance();
            OnPropertyChanged(null);
        }

        public void UpdateDistance()
        {
            if (Place != null && Place.Location != null)
            {
                PlacesHelper.UpdateDistanceThroughBinding(Place);
            }
        }

        public void Clear()
        {
            Advertisement = null;
            Icon = null;
            Place = null;
            OnPropertyChanged(null);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
