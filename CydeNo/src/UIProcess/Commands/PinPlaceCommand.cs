/*
 * Pins a place shown in a PlaceMiniMap to the start screen as a flip tile that opens the place
 * details page. Execute first prepares the foreground image, then asks a MapImage to render the
 * background map; when its ResultReturned event fires, FinishTileCreation builds the tile's query
 * string, logs analytics and creates the tile. Both steps share state through the image fields and
 * the saved command parameter, so one instance serves one pin at a time.
 */
using CydeNo.Navigation;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;
using CydeNo.OneWorld;
using CydeNo.OneWorld.Venue.ViewModels;
using System;
using System.Device.Location;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Collections.Generic;

namespace CydeNo.UIProcess.Commands
{
    public class PinPlaceCommand : AnalyticsCommand
    {
        /// <summary>
        /// The margin in the favorite image of the flip tile, so that it does not stick to the edges of the tile face.
        /// </summary>
        private const int FlipTileAreaFavoriteImageMargin = 8;

        /// <summary>
        /// Compared against secondaryTileType to choose the region-specific query key and favorite
        /// transforms.
        /// </summary>
        private const string TypeRegion = "Region";

        private bool supportsWideTile = false;
        /// <summary>
        /// Set only by the map render callback; FinishTileCreation does nothing while it is null.
        /// </summary>
        private Image backgroundImage;
        private Image wideBackgroundImage;
        private Image foregroundImage;
        /// <summary>
        /// Kept from Execute so the analytics call in FinishTileCreation, which runs later from the
        /// render callback, reports the original sender.
        /// </summary>
        private object commandParameter;

        public override async void Execute(object parameter)
        {
            var miniMap = parameter as PlaceMiniMap;
            if (miniMap != null && miniMap.Result != null)
            {
                var place = miniMap.Result;
                // Declared before the lambda so the lambda can unsubscribe itself and fire at most
                // once for this MapImage.
                var mapHandler = default(EventHandler<MapImageEventArgs>);
                var mapCreator = new MapImage();

                this.commandParameter = parameter;

                mapHandler = (s, e) =>
                {
                    mapCreator.ResultReturned -= mapHandler;
                    backgroundImage = new Image { Source = e.MapImage, Stretch = Stretch.Fill };
                    this.FinishTileCreation(place);
                };

                // Subscribed before any CreateImage call so a result raised during the call is not
                // missed.
                mapCreator.ResultReturned += mapHandler;

                // Places with a valid bounding box are drawn as areas, so only favorites get a
                // foreground image, the favorites area graphic; non-favorite areas keep whatever
                // foreground the field already holds.
                if (place.IsBoundingBoxValid)
                {
                    if (place.IsFavorite)
                    {
                        this.foregroundImage = new Image { Source = new BitmapImage(new Uri("/CydeNo;component/Images/maptile.favorites_area.png", UriKind.Relative)), Stretch = Stretch.Fill };
                    }
                }
                else
                {
                    BitmapImage foreground;
                    // Awaited before any CreateImage call, so the foreground is set before the
                    // render callback can read it.
                    try
                    {
                        // We are trying to download the favorites or place icon.
                        foreground = await (place.IsFavorite ?
                            PlacesIconHelper.GetFavoriteIconAsync(place) : PlacesIconHelper.GetMapIconAsync(place, true));
                    }
                    catch (Exception)
                    {
                        // We failed to download the icon, so an image without source is used.
                        foreground = new BitmapImage();
                    }

                    this.foregroundImage = new Image { Source = foreground, Stretch = Stretch.Fill };
                }

                // Venues are rendered with their venue data on the current map control, areas by
                // their bounding box, and other places around their location.
                if (place.IsVenue)
                {
                    mapCreator.CreateImage(ShellTileHelper.MediumTileSize, ThemeType.Colorful, new Point(0, 0), place.BoundingBox, new VenueObject() { Id = place.Id, Location = place.Location, Title = place.Title, VenueData = place.VenueData }, MapService.Current.MapControl);
                }
                else if (place.IsBoundingBoxValid)
                {
                    mapCreator.CreateImage(ShellTileHelper.MediumTileSize, place.BoundingBox);
                }
                else
                {
                    // Center the teardrop icon so that the coordinate it points to is picture centered.
                    var createImageOffset = new Point
                    {
                        X = 0,
                        Y = 115 / 2d - (115 - PlacesIconHelper.DefaultIconRenderOrigin.Y * 115),
                    };
                    // The Y offset is 115/2 − (115 − origin.Y × 115); an origin Y of 1 gives 57.5,
                    // and 0.5 gives 0, so the render is shifted by where the icon's anchor sits.
                    mapCreator.CreateImage(ShellTileHelper.MediumTileSize, place.Location, (int)Application.Current.Resources["CydeNo.OneWorld.MapDefaultZoom"], ThemeType.Colorful, createImageOffset);
                }
            }
        }

        private void FinishTileCreation(SearchResult place)
        {

            if (place == null || backgroundImage == null)
            {
                return;
            }

            var isGeoCoded = place.Location != null && !place.Location.IsUnknown;
            // Takes 32 characters of a new GUID string, starting at its second character, as the
            // tile's identifier in the query string and in the tile.
            var tileId = Guid.NewGuid().ToString().Substring(1, 32);
            string secondaryTileType = null;
            var foregroundAreaTransform = default(CompositeTransform);
            var foregroundMediumTransform = default(CompositeTransform);
            var foregroundSmallTransform = default(CompositeTransform);
            // Falls back to the first formatted address line with newlines turned into spaces, or
            // to an empty title when there is no address.
            var shellTileTitle = !string.IsNullOrEmpty(place.PlaceTitle) ? place.PlaceTitle : place.Address == null ? string.Empty :
                AddressHelper.CleanupFormattedAddress(CydeNo.OneWorld.Address.GetFormattedAddress(place.Address, "PlacesHeaderAddress")[0]).Replace('\n', ' ');
            var shellTileSubTitle = AddressHelper.FormatAsSearchResultAddress(place.Address);

            var dict = new Dictionary<string, string>();

            // With neither Id nor SerializedRequest the tile is a Region for a valid bounding box,
            // an Address when geocoded, or nothing; otherwise it is a Region or a Place, and an Id
            // is added when present.
            if (string.IsNullOrEmpty(place.Id) && string.IsNullOrEmpty(place.SerializedRequest))
            {
                if (place.IsBoundingBoxValid)
                {
                    secondaryTileType = TypeRegion;
                }
                else if (isGeoCoded)
                {
                    secondaryTileType = "Address";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(place.Id))
                {
                    dict.Add("placeId", place.Id);
                }
                if (place.IsBoundingBoxValid)
                {
                    secondaryTileType = TypeRegion;
                }
                else
                {
                    secondaryTileType = "Place";
                }
            }

            if (secondaryTileType == TypeRegion)
            {
                dict.Add("boundingbox", place.BoundingBox.ToString());
                if (place.IsFavorite)
                {
                    // The translation is (tile size − 60) / 2 − 8 on each axis, with Y negated;
                    // for a 200-pixel side that is 62, moving the image right and up toward the
                    // corner while leaving the 8-pixel margin.
                    foregroundMediumTransform = new CompositeTransform { TranslateX = (ShellTileHelper.MediumTileSize.Width - 60) / 2 - FlipTileAreaFavoriteImageMargin, TranslateY = -((ShellTileHelper.MediumTileSize.Height - 60) / 2 - FlipTileAreaFavoriteImageMargin) };
                    foregroundSmallTransform = new CompositeTransform { TranslateX = (ShellTileHelper.SmallTileSize.Width - 60) / 2 - FlipTileAreaFavoriteImageMargin, TranslateY = -((ShellTileHelper.SmallTileSize.Height - 60) / 2 - FlipTileAreaFavoriteImageMargin) };
                    foregroundAreaTransform = new CompositeTransform { TranslateX = (ShellTileHelper.WideTileSize.Width - 60) / 2 - FlipTileAreaFavoriteImageMargin, TranslateY = -((ShellTileHelper.WideTileSize.Height - 60) / 2 - FlipTileAreaFavoriteImageMargin) };
                }
            }

            if (isGeoCoded)
            {
                // The invariant culture keeps a period as the decimal separator whatever the
                // phone's language.
                dict.Add("placeLat", place.Location.Latitude.ToString(CultureInfo.InvariantCulture));
                dict.Add("placeLon", place.Location.Longitude.ToString(CultureInfo.InvariantCulture));
            }

            dict.Add("tileidentifier", tileId);

            if (place.IsVenue)
            {
                dict.Add("placeBid", place.VenueData.BuildingId);
                dict.Add("placeBBoundBox", place.VenueData.BuildingBoundingBox.ToString());

                if (!string.IsNullOrEmpty(place.VenueData.SpaceId))
                {
                    dict.Add("placeSid", place.VenueData.SpaceId);
                }
            }

            // Untyped places, neither linkable nor a region nor geocoded, end here, so no
            // analytics entry and no tile are produced.
            if (string.IsNullOrEmpty(secondaryTileType))
                return;

            var tileUri = Helper.FormatQueryString(new Uri("/PlaceDetails", UriKind.Relative), dict).OriginalString;

            var analyticParams = new Dictionary<object, object>()            
            { 
                { AnalyticsService.HACObjectKeys.Place, place },
                { AnalyticsService.HACLogParameters.Type, secondaryTileType }
            };

            // Sends the place and the chosen tile type for analytics before the tile is created.
            this.Execute(this.commandParameter, analyticParams);

            using (MemoryStream stream = new MemoryStream())
            {
                var serializer3 = new DataContractSerializer(typeof(PlaceDetailsNavigationMessage));
                serializer3.WriteObject(stream, this.CreateNavigationMessage(place));
                // Rewound so CreateFlipTile reads the serialized navigation message from its
                // start.
                stream.Position = 0;
                // The wide background and the area transform are passed only when supportsWideTile
                // is set.
                ShellTileHelper.CreateFlipTile(new Uri(tileUri, UriKind.Relative), tileId, shellTileTitle, shellTileSubTitle, this.foregroundImage, this.backgroundImage, this.supportsWideTile ? this.wideBackgroundImage : null, foregroundMediumTransform, foregroundSmallTransform, this.supportsWideTile ? foregroundAreaTransform : null, stream);
            }
        }
        /// <summary>
        /// Returns null when the place is missing, or when it has no Id, no serialized request and
        /// no known location.
        /// </summary>
        private PlaceDetailsNavigationMessage CreateNavigationMessage(SearchResult place)
        {

            if (place == null)
                return null;

            var isLinkable = !string.IsNullOrEmpty(place.Id) || !string.IsNullOrEmpty(place.SerializedRequest);
            var isGeoCoded = place.Location != null && !place.Location.IsUnknown;

            if (!isLinkable && !isGeoCoded)
                return null;

            return new PlaceDetailsNavigationMessage(place, true, false);
        }
    }
}
