using CydeNo.Services.Entities.Place;

namespace CydeNo.Services
{
    /// <summary>
    /// The PlaceUploadMetaData defines the type of Place data being uploaded.
    /// The ContentType is defined as defined by Places API (monoblock or textual).
    /// The review is used by the rating service.
    /// </summary>
    public class PlaceUploadMetaData
    {
        /// <summary>
        /// used for detail retrieval
        /// </summary>
        /// <param name="type"></param>
        public PlaceUploadMetaData(string type, string key)
        {
            // Only the storage key is set here; Review stays null.
            ContentType = type;
            IsolatedStorageKey = key;
        }

        /// <summary>
        /// used for review upload
        /// </summary>
        /// <param name="type"></param>
        public PlaceUploadMetaData(string type, ReviewContent review)
        {
            // IsolatedStorageKey stays null for review uploads.
            ContentType = type;
            Review = review;
        }

        public string ContentType { get; private set; }

        public string IsolatedStorageKey { get; private set; }

        public ReviewContent Review { get; private set; }
    }
}
