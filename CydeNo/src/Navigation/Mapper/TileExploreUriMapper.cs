/*
 * Turns a tile launch link into a navigation to the nearby page. CreateUri builds the relative
 * tile link, whose query holds a storage key and an AR flag. MapUri, when the base class accepts
 * the link and no message is pending, calls HandleQueryString to build a places message. That
 * message starts from the saved map state, takes an optional origin and center from a latlon
 * parameter, and loads a stored explore result named by the storage key.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Runtime.Serialization;
using CydeNo.OneWorld.UIControls;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.SearchListItem;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper
{
    public class TileExploreUriMapper : AppUriMapper
    {
        private static readonly Uri Uri = new Uri("/CydeNo;component/UIProcess/NearbyPage.xaml", UriKind.RelativeOrAbsolute);
        public const string PlacesTileAccessUri = "/TileExplore";

        public const string StorageKeyQueryKey = "storagekey";
        public const string StoragePrefixKey = "TileExplore.";

        internal override Uri PageUri
        {
            get { return Uri; }
        }

        protected override string AccessUri
        {
            get { return PlacesTileAccessUri; }
        }
        /// <summary>
        /// Generate Uri 
        /// </summary>
        public static Uri CreateUri(string context, bool isArTile = false)
        {
            var param = new Dictionary<string, string>
            {
                { StorageKeyQueryKey, context },
                { "startAr", isArTile.ToString() }
            };
            var uri = new Uri(PlacesTileAccessUri, UriKind.Relative);
            return Helper.FormatQueryString(uri, param);
        }

        public override Uri MapUri(Uri uri)
        {
            if (CanHandle(uri))
            {
                // An already pending message wins; the query is parsed only when none is set.
                NavigationMessage.Current = NavigationMessage.Current ?? HandleQueryString(uri);
                return (PageUri);
            }
            return uri;
        }
        /// <summary>
        /// Gets extra places from storage, and set them as `ExploreCategory` on the message
        /// </summary>
        protected PlacesNavigationMessage HandleQueryString(Uri uri)
        {
            PlacesNavigationMessage result = null;
            try
            {
                var parameters = Helper.ParseQueryString(uri);

                // A link with no query parameters yields null.
                if (parameters.Count > 0)
                {
                    result = new PlacesNavigationMessage(null, null);

                    //restore state from the storage
                    var lastState = Storage.GetState() as MapNavigationMessage;
                    if (lastState != null)
                    {
                        // Fills the new message from the last saved map state first, so the query
                        // values below override its origin and center.
                        lastState.CopyTo(result);
                    }

                    if (parameters.ContainsKey("latlon"))
                    {
                        var coordinate = new GeoCoordinate().ParseFrom(parameters["latlon"]);
                        result.Origin = new Place { Location = coordinate };
                        result.Center = coordinate;
                    }

                    if (parameters.ContainsKey(StorageKeyQueryKey))
                    {

                        // The key is escaped before the storage lookup, so it has to match the key
                        // under which the tile data was written.
                        var explorekey = Uri.EscapeDataString(parameters[StorageKeyQueryKey]);
                        if (!string.IsNullOrEmpty(explorekey) && Storage.CheckTileData(Storage.TileType.Explore,explorekey))
                        {
                            var serializer = new DataContractSerializer(typeof(ExploreResult));
                            using (var stream = Storage.ReadTileData(Storage.TileType.Explore,explorekey))
                            {
                                if (stream != null)
                                    result.ExploreCategory = serializer.ReadObject(stream) as ExploreResult;
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {

            }


            // Any exception is swallowed, so the caller gets null or a message filled only up to
            // the step that failed.
            return result;
        }
    }
}
