namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Class that describes a place marker
    /// </summary>
    public class PlacesMarker : CydeNo.OneWorld.Marker
    {
        /// <summary>
        /// Search result property of this marker
        /// </summary>
        public SearchResult Result { get; set; }
    }
}
