/*
 * Hands guidance to the directions model's End over to whatever suits the chosen transport mode.
 * Execute takes the mode as its parameter and passes the end place and mode to the base class's
 * two-argument Execute. It then branches: car launches an ms-drive-to: URI, walk navigates to the
 * in-app walk guidance page, and public transport launches a public-transit: URI. The drive URI is
 * filled by two helpers sharing one dictionary, and it is rebuilt without name and address fields
 * when it is too long. Failures show a generic communication failure message.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Text;
using System.Windows;
using Windows.System;
using CydeNo.Navigation;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.LpaApi;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIProcess.ViewModels;

namespace CydeNo.UIProcess.Commands
{
    class StartGuidanceCommand : AnalyticsCommand
    {
        private readonly DirectionsViewModel model;

        public StartGuidanceCommand(DirectionsViewModel model)
        {
            this.model = model;
        }
        
        /// <summary>
        /// Upper limit, in characters of Uri.ToString(), for a drive URI that carries the full
        /// destination name and address.
        /// </summary>
        const int MaxLaunchUriLength = 2000;

        public override void Execute(object parameter)
        {
            // Any parameter that is not a boxed TransportMode, null included, makes the command do
            // nothing.
            if (model == null || !(parameter is RouteProvider.TransportMode))
            {
                return;
            }
            
            RouteProvider.TransportMode transport = (RouteProvider.TransportMode) parameter;
            
            var parameters = new Dictionary<object, object>
            {
                { AnalyticsService.HACObjectKeys.SearchResult, this.model.End },
                { AnalyticsService.HACObjectKeys.TransportMode, transport },
            };

            // The base overload runs before the switch, so it happens even when the later launch
            // fails.
            this.Execute(parameter, parameters);

            if (this.model.Start != null)
            {
                this.model.Start = this.model.Start.Clone();
            }

            // Modes other than Car, Walk and Pt fall through with no action.
            switch (transport)
            {
                case RouteProvider.TransportMode.Car:
                    LaunchDriveApp();
                    break;
                case RouteProvider.TransportMode.Walk:
                    // NavigationMessage.Current is set to a walk message holding End before
                    // Navigate is called.
                    NavigationMessage.Current = new WalkGuidanceNavigationMessage(this.model.End);
                    Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/WalkGuidancePage.xaml", UriKind.RelativeOrAbsolute));
                    break;
                case RouteProvider.TransportMode.Pt:
                    LaunchPtApp();
                    break;
            }
        }

        /// <summary>
        /// Callers cannot await this async void method. A missing destination or location and any
        /// exception from the launcher both end in the same error message.
        /// </summary>
        public async void LaunchDriveApp()
        {
            bool exceptionCatched = false;
            if (this.model.End == null || this.model.End.Location == null)
            {
                exceptionCatched = true;
            }
            else
            {
                var parameters = new Dictionary<string, string>();

                // AddDriveParameters adds the coordinates and route options first;
                // AddDriveDestinationParameters then adds the name and address. Both use Add, so
                // neither may meet keys the other already added.
                parameters = this.AddDriveParameters(parameters);
                parameters = this.AddDriveDestinationParameters(parameters);
                Uri launchUri = Helper.FormatQueryString(new Uri("ms-drive-to:", UriKind.RelativeOrAbsolute), parameters);

                // Example: if the full URI is 2100 characters long, it is rebuilt from a fresh
                // dictionary with only coordinates, view and route options. That drops
                // destination.name and every destination.address field.
                if (launchUri.ToString().Length > MaxLaunchUriLength)
                {
                    var parametersWithoutAddress = new Dictionary<string, string>();

                    parametersWithoutAddress = this.AddDriveParameters(parametersWithoutAddress);
                    launchUri = Helper.FormatQueryString(new Uri("ms-drive-to:", UriKind.RelativeOrAbsolute), parametersWithoutAddress);
                }

                try
                {
                    // Any exception from the launcher is caught here and turned into the error
                    // message below.
                    await Launcher.LaunchUriAsync(launchUri);
                }
                catch (Exception)
                {
                    exceptionCatched = true;
                }
            }

            if (exceptionCatched)
            {
                ErrorHelper.ShowErrorMessage(new CommunicationFailure(CommunicationFailReason.Unknown, false), null);
            }
        }

        private async void LaunchPtApp()
        {
            // Shared by the missing-location check and a false launch result.
            Action errorHandler = () => { ErrorHelper.ShowErrorMessage(new CommunicationFailure(CommunicationFailReason.Unknown, false), null); };

            if (this.model.End == null || this.model.End.Location == null)
            {
                errorHandler();
                return;
            }

            var destination = this.model.End;
            var origin = this.model.Start;
            var query = new StringBuilder("public-transit://v1/Route?");

            // The R format writes each double at round-trip precision, and invariant culture
            // writes a dot, e.g. destination.latlon=52.52,13.405.
            query.AppendFormat(
                CultureInfo.InvariantCulture,
                "destination.latlon={0:R},{1:R}", destination.Location.Latitude, destination.Location.Longitude);

            // A name is sent only when PlaceTitle is set. For the my-position place, the escaped
            // formatted address is sent in place of the title.
            if (!String.IsNullOrEmpty(destination.PlaceTitle))
            {
                query.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "&destination.name={0}",
                    Uri.EscapeDataString(destination.IsMyPosition ? destination.AddressFormatted : destination.PlaceTitle));
            }

            // Origin coordinates are added only for a Start that has a location and is not the
            // my-position place; otherwise the query holds only destination fields.
            if (origin != null && !origin.IsMyPosition && origin.Location != null)
            {
                query.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "&origin.latlon={0:R},{1:R}", origin.Location.Latitude, origin.Location.Longitude);

                if (!String.IsNullOrEmpty(origin.PlaceTitle))
                {
                    // Escaped so spaces and reserved characters in the title cannot break the
                    // query string.
                    query.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "&origin.name={0}",
                        Uri.EscapeDataString(origin.PlaceTitle));
                }
            }

            var uri = new Uri(query.ToString());
            var result = await Launcher.LaunchUriAsync(uri);

            // A false result from LaunchUriAsync means the URI was not launched, and the shared
            // error is shown.
            if (!result)
            {
                errorHandler();
            }
        }

        /// <summary>
        /// Adds the destination coordinates in invariant culture, plus a preview view, optimized
        /// routing and every listed road type allowed. Returns the same dictionary it was given,
        /// which must not already hold any of these keys.
        /// </summary>
        private Dictionary<string, string> AddDriveParameters(Dictionary<string, string> parameters)
        {
            parameters.Add("destination.latitude", this.model.End.Location.Latitude.ToString(CultureInfo.InvariantCulture));
            parameters.Add("destination.longitude", this.model.End.Location.Longitude.ToString(CultureInfo.InvariantCulture));
            parameters.Add("view", "preview");
            parameters.Add("route.type", "optimized");
            parameters.Add("route.allowFerries", "true");
            parameters.Add("route.allowHighways", "true");
            parameters.Add("route.allowTollroads", "true");
            parameters.Add("route.allowUnpavedRoads", "true");
            parameters.Add("route.allowTunnels", "true");
            parameters.Add("route.allowRailFerries", "true");

            return parameters;
        }

        private Dictionary<string, string> AddDriveDestinationParameters(Dictionary<string, string> parameters)
        {
            // With no End the dictionary comes back unchanged.
            if (this.model.End == null)
            {
                return parameters;
            }

            string name = this.model.End.PlaceTitle;

            // Without a structured address, only destination.name is added, from PlaceTitle or as
            // an empty string.
            if (this.model.End.Address == null)
            {
                parameters.Add("destination.name", name ?? string.Empty);
            }

            if (this.model.End.Address != null)
            {
                // An empty title falls back to PlacesHelper.PlaceName for this place.
                if (string.IsNullOrEmpty(name))
                {
                    name = PlacesHelper.PlaceName(this.model.End, null);
                }

                parameters.Add("destination.name", name ?? string.Empty);
                // Null address parts become empty strings, so every destination.address key is
                // present whenever Address is set.
                parameters.Add("destination.address.country", this.model.End.Address.CountryName ?? string.Empty);
                parameters.Add("destination.address.county", this.model.End.Address.County ?? string.Empty);
                parameters.Add("destination.address.district", this.model.End.Address.District ?? string.Empty);
                parameters.Add("destination.address.city", this.model.End.Address.City ?? string.Empty);
                parameters.Add("destination.address.postcode", this.model.End.Address.PostalCode ?? string.Empty);
                parameters.Add("destination.address.street", this.model.End.Address.Street ?? string.Empty);
                parameters.Add("destination.address.houseno", this.model.End.Address.HouseNumber ?? string.Empty);
                parameters.Add("destination.address.state", this.model.End.Address.State ?? string.Empty);
            }

            return parameters;

        }
    }
}
