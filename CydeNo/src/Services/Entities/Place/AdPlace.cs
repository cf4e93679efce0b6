using System.Threading.Tasks;
using System.Device.Location;
using System.Windows.Media.Imaging;
using CydeNo.OneWorld;
using CydeNo.OneWorld.ImageService.Transforms;
using CydeNo.UIComponents.InfoBubble.Data;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Gets the Ad information for this SearchResult.
    /// </summary>
    public class AdPlace : Place
    {
        /// <summary>
        /// Gets or sets the ad details URI.
        /// </summary>
        public string AdDetailsUri { get; set; }

        /// <summary>
        /// Gets or sets the info bubble data.
        /// </summary>
        /// <value>
        /// The info bubble data.
        /// </value>
        public AdsInfoBubbleData InfoBubbleData { get; set; }

        /// <summary>
        /// Gets the icon to be used for this search result
        /// </summary>
        /// <returns></returns>
        public override async Task<BitmapImage> GetMapIcon(bool handleFavoriteState = true) 
        {
            try
            {
                // The ad icon is built from IconBaseUrl and scaled to AdService.MarkerSize,
                // instead of the shared place icon path used with NoTransform.
                var places = new AdMarkerIconInfo(this.IconBaseUrl) { Usage = IconUsage.Map };
                ImageData imgData = await PlacesIconHelper.GetPlacesIcon(places, new SizeTransform(AdService.MarkerSize));
                return PlacesIconHelper.ToBitmapImage(imgData); 
            }
            catch
            {
                // Any failure while loading yields an empty BitmapImage instead of a faulted task.
                return new BitmapImage();
            }
        }

        /// <summary>
        /// Gets the favorites icon.
        /// </summary>
        /// <returns>A task containing the favorites icon</returns>
        public override async Task<BitmapImage> GetFavoriteIcon() 
        {
            try
            {
                // This differs from the map icon only in asking for the favourite variant.
                var favorites = new AdMarkerIconInfo(this.IconBaseUrl) { Usage = IconUsage.Map, IsFavorite = true};
                ImageData imgData = await PlacesIconHelper.GetPlacesIcon(favorites, new SizeTransform(AdService.MarkerSize));
                return PlacesIconHelper.ToBitmapImage(imgData);                
            }
            catch
            {
                return new BitmapImage();
            }
        }
    }
}
