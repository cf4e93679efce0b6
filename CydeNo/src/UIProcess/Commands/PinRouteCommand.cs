/*
 * Creates a flip tile for the destination held in the directions model's End. Execute works out
 * the tile's front and back texts, then asks a MapImage for a map of the destination and waits for
 * its ResultReturned event. The handler wraps the bitmap in an Image and calls FinishTileCreation.
 * FinishTileCreation builds a /Directions/ link holding the place, coordinates, tile id and
 * transport mode, and passes everything to ShellTileHelper.CreateFlipTile. The same generated
 * identifier goes into both the link and the tile, and the MapImage lives only until its first
 * result arrives.
 */
using CydeNo.OneWorld;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CydeNo.UIProcess.ViewModels;
using CydeNo.UIComponents.DataTemplates.DataTemplateSelectors;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.Helper.MapDataTemplate;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIComponents.Helper.Validation;
using CydeNo.Services;
using CydeNo.UIComponents.UIElements;
using CydeNo.UIProcess.Models;
using CydeNo.UIComponents.Helper.Validation.DataTemplate;
using CydeNo.UIProcess.Controls;

namespace CydeNo.UIProcess.Commands
{
    class PinRouteCommand : BaseCommand
    {
        private readonly DirectionsViewModel model;

        public PinRouteCommand(DirectionsViewModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Always false, and FinishTileCreation is called with a null wide image.
        /// </summary>
        public bool SupportsWideTile
        {
            get
            {
                return false;
            }
        }

        public override void Execute(object parameter)
        {
            // Without a destination nothing is pinned and no map request is made.
            if (model == null || model.End == null)
            {
                return;
            }
            
            // Guid.ToString() gives 36 characters with hyphens; this keeps the 32 characters
            // starting at index 1, so the first character is dropped and the hyphens in that range
            // stay. The value becomes the tileidentifier parameter and the tile's id.
            string uid = Guid.NewGuid().ToString().Substring(1, 32);

            Image icon = new Image
            {
                Source = new BitmapImage(new Uri("/CydeNo;component/Images/Routing/directions_finish_map.png", UriKind.RelativeOrAbsolute)),
                Stretch = Stretch.Fill
            };

            // Uses PlaceTitle first. Without it, the text is the first line of the address in the
            // PlacesHeaderAddress format, with line breaks turned into spaces. With neither, it is
            // an empty string.
            string frontText = !string.IsNullOrEmpty(model.End.PlaceTitle) ? model.End.PlaceTitle
            : model.End.Address != null ? AddressHelper.CleanupFormattedAddress(OneWorld.Address.GetFormattedAddress(model.End.Address, "PlacesHeaderAddress")[0]).Replace(Environment.NewLine, " ") : string.Empty;
            
            string backText = String.Empty;

            // The search-result formatting is tried only when the structured address carries its
            // own formatted text.
            if (model.End.Address != null && !string.IsNullOrEmpty(model.End.Address.AddressFormatted))
            {
                backText = AddressHelper.FormatAsSearchResultAddress(model.End.Address);
            }

            // End.AddressFormatted is the fallback when the structured address gave nothing.
            if (string.IsNullOrEmpty(backText) && !string.IsNullOrEmpty(model.End.AddressFormatted))
            {    
                 backText = model.End.AddressFormatted;
            }

            var mapCreator = new MapImage();
            // Declared as null first so the lambda can refer to itself and detach.
            EventHandler<MapImageEventArgs> callback = null;
            callback = (sender, e) =>
            {
                // Detaching first means a later ResultReturned from the same MapImage creates no
                // second tile.
                mapCreator.ResultReturned -= callback;
                
                WriteableBitmap bitmap = e.MapImage;
                
                Image image = new Image
                {
                    Source = bitmap,
                    Stretch = Stretch.Fill
                };

                FinishTileCreation(icon,
                    uid,
                    frontText,
                    backText,
                    image,
                    null);

                // Disposed only after FinishTileCreation returns, so each MapImage serves exactly
                // one result.
                mapCreator.Dispose();
            };


            Point backImageOffset = new Point(0.978494623655914, 0.9801980198019802);

            // With the offsets above, X = -(46.5 - (93 - 91)) = -44.5 and Y = 50.5 - (101 - 99) =
            // 48.5. The handler is attached after this and before CreateImage runs, so it is in
            // place whenever the result is raised.
            Point mapAlignmentOffset = new Point()
            {
                X = (-1.0) * ((46.5 - (93.0 - backImageOffset.X * 93)) - 0.0),
                Y = ((50.5 - (101.0 - backImageOffset.Y * 101)) - 0.0)
            };
            
            (mapCreator).ResultReturned += callback;
            (mapCreator).CreateImage(ShellTileHelper.MediumTileSize,
                                     model.End.Location,
                                     (int)(Application.Current.Resources["CydeNo.OneWorld.MapDefaultZoom"]),
                                     ThemeType.Tile,
                                     mapAlignmentOffset);
        }

        /// <summary>
        /// Called from the map callback, where backImage is the rendered map and wideImage is null.
        /// </summary>
        void FinishTileCreation(Image icon, string uid, string frontText, string backText, Image backImage, Image wideImage)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // With an id the link carries placeId; without one it carries the front text as
            // destination.title instead.
            if (!string.IsNullOrEmpty(this.model.End.Id))
            {
                parameters.Add("placeId", this.model.End.Id);
            }
            else
            {
                parameters.Add("destination.title", frontText);
            }

            if (this.model.End.IsVenue && this.model.End.VenueData != null)
            {
                parameters.Add("placeSid", this.model.End.VenueData.SpaceId);
                parameters.Add("placeBid", this.model.End.VenueData.BuildingId);
                // Set through the indexer because destination.title may already exist from the
                // no-id branch, where Add would throw on the duplicate key.
                parameters["destination.title"] = frontText;
            }

            // Invariant culture keeps a dot as the decimal separator, so the comma between the two
            // numbers stays unambiguous, e.g. "52.52,13.405".
            parameters.Add("destination.latlon",
                this.model.End.Location.Latitude.ToString(CultureInfo.InvariantCulture)
                + ","
                + this.model.End.Location.Longitude.ToString(CultureInfo.InvariantCulture));

            parameters.Add("tileidentifier", uid);
            string mode;
            // Car maps to car and Walk to pedestrian; every other mode, Pt included, maps to
            // publicTransport.
            switch (this.model.CurrentMode)
            {
                case RouteProvider.TransportMode.Car:
                    mode = "car";
                    break;
                case RouteProvider.TransportMode.Walk:
                    mode = "pedestrian";
                    break;
                default:
                    mode = "publicTransport";
                    break;
            }
            parameters.Add("mode", mode);

            // The query string is appended to the relative /Directions/ URI, and its
            // OriginalString becomes the tile's navigation target.
            string addParams = Helper.FormatQueryString(new Uri("/Directions/", UriKind.Relative), parameters).OriginalString;

            CompositeTransform wideFrontImageTransform = new CompositeTransform { TranslateX = -7, TranslateY = 0 };
            // Each scale is the small tile dimension divided by the medium one, multiplied by 2.
            CompositeTransform wideBackImageTransform = new CompositeTransform
            {
                TranslateX = -7,
                TranslateY = -20,
                ScaleX = ShellTileHelper.SmallTileSize.Width/ShellTileHelper.MediumTileSize.Width*2,
                ScaleY = ShellTileHelper.SmallTileSize.Height/ShellTileHelper.MediumTileSize.Height*2
            };

            // The uid is passed both inside the link and as the tile identifier, so the two always
            // match.
            ShellTileHelper.CreateFlipTile(new Uri(addParams, UriKind.Relative), uid,
                                           frontText,
                                           backText,
                                           icon,
                                           backImage,
                                           wideImage,
                                           wideFrontImageTransform,
                                           wideBackImageTransform,
                                           null,
                                           null);
        }
    }
}
