using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Drive;
using Drive.Entities;
using Drive.Factories;
using Drive.Model;
using Drive.ProtocolHandlers;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Services.Settings;
using HERE.Account.Phone;
using Drive.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The navigation program's own logic: launch URIs, search results, stored history, units.
    /// </summary>
    public class DriveTests
    {
        private static IDictionary<string, string> Parse(string uri, out IDictionary<string, string> errors)
        {
            return ProtocolManager.GetProtocolHandler(uri).TryParseParameters(out errors);
        }

        [Fact]
        public void DriveToUriWithCoordinatesOpensThePreviewOfThatPlace()
        {
            IDictionary<string, string> errors;
            // The phone hands a protocol launch to the app as /Protocol?encodedLaunchUri=...
            var parameters = Parse("/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777&destination.name=Brandenburg Gate"), out errors);

            Assert.Empty(errors);
            Assert.Equal("preview", parameters["view"]);
            Assert.Equal("52.5163", parameters["destination.latitude"]);
            Assert.Equal("Brandenburg Gate", parameters.GetDestination().CustomTitle);
        }

        [Fact]
        public void AppToAppLinkBecomesTheLegacyDestinationParameters()
        {
            IDictionary<string, string> errors;
            var parameters = Parse("guidance-drive://v2.0/navigate/destination/?latlon=60.17,24.94&title=Helsinki", out errors);

            Assert.Empty(errors);
            Assert.Equal("preview", parameters["view"]);
            Assert.Equal("60.17", parameters["destination.latitude"]);
            Assert.Equal("24.94", parameters["destination.longitude"]);
            Assert.Equal("Helsinki", parameters["destination.name"]);
        }

        [Fact]
        public void LatitudeOutOfRangeIsAnError()
        {
            IDictionary<string, string> errors;
            var parameters = Parse("/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("ms-drive-to:?destination.latitude=95&destination.longitude=13.4"), out errors);

            Assert.Null(parameters);
            Assert.Equal(new[] { "destination.latitude" }, errors.Keys.ToArray());
        }

        [Fact]
        public void SearchResultsBecomeDestinations()
        {
            const string response = "{\"id\":\"r1\",\"results\":[{\"categories\":[{\"iconId\":3,\"id\":9000284,\"name\":\"Cafe\"}]," +
                "\"properties\":{\"title\":\"Cafe Einstein\",\"type\":\"POI\",\"geoLatitude\":\"52.5096\",\"geoLongitude\":\"13.3761\"," +
                "\"addrStreetName\":\"Kurfuerstenstrasse\",\"addrHouseNumber\":\"N/A\",\"addrCityName\":\"Berlin\",\"addrCountryCode\":\"DEU\",\"placesId\":\"p-42\"}}]}";

            Destination[] results = SearchResultsParser.ParseSearchResults(new MemoryStream(Encoding.UTF8.GetBytes(response)));

            var destination = Assert.Single(results);
            Assert.Equal("Cafe Einstein", destination.AddressTitle);
            Assert.Equal(52.5096, destination.Position.Latitude);
            Assert.Equal(9000284, destination.CategoryId);
            Assert.Equal("p-42", destination.PlaceId);
            Assert.Equal(string.Empty, destination.Address.HouseNumber);
        }

        [Fact]
        public void DirectionsRowShowsInstructionRoadDistanceAndTime()
        {
            // The row's look comes from the part's theme (its default style key).
            var texts = System.Windows.UiThread.Default.Invoke(() =>
            {
                var row = new Drive.Controls.DirectionsListItem { Title = "Turn right", SubTitle = "Pariser Platz", DistanceFromStart = "1.6 km", TimeFromStart = "2 min" };
                row.ApplyTemplate();
                return Texts(row).ToArray();
            });

            Assert.Equal(new[] { "Turn right", "Pariser Platz", "1.6 km", "2 min" }, texts);
        }

        private static IEnumerable<string> Texts(System.Windows.DependencyObject element)
        {
            if (element is System.Windows.Controls.TextBlock text) yield return text.Text;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
                foreach (var t in Texts(System.Windows.Media.VisualTreeHelper.GetChild(element, i)))
                    yield return t;
        }

        private sealed class LineRoute : Nokia.CALTATO.IRoute
        {
            public IList<Nokia.CALTATO.IManeuver> Maneuvers => new List<Nokia.CALTATO.IManeuver>();
            public IList<Nokia.CALTATO.IRouteElement> RouteElements => new List<Nokia.CALTATO.IRouteElement>();
            public uint Duration => 0;
            public uint Length => 0;
            public IList<Nokia.CALTATO.IGeoCoordinates> Geometry { get; set; }
            public Nokia.CALTATO.IGeoRect BoundingBox => null;
        }

        [Fact]
        public void TrafficAreasAlongARouteCoverARadiusUnderAKilometre()
        {
            var route = new LineRoute { Geometry = new List<Nokia.CALTATO.IGeoCoordinates> { new Nokia.CALTATO.GeoCoordinates(52.52, 13.40), new Nokia.CALTATO.GeoCoordinates(52.53, 13.40) } };

            var areas = TrafficHelper.RouteToVicinity(route, new GeoCoordinate(52.52, 13.40), 500, 50000);

            Assert.NotEmpty(areas);
            Assert.All(areas, area => Assert.Equal(1u, area.Radius));
        }

        [Fact]
        public void FeatureSwitchesComeFromThePackageFile()
        {
            // Features.xml switches FullRouteSettings on and WriteLogOnCrash off.
            Assert.True(FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.FullRouteSettings));
            Assert.False(FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.WriteLogOnCrash));
        }
    }

    /// <summary>
    /// Stores of the navigation program that live in isolated storage; they run alone because the
    /// storage folder is a process-wide setting.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class DriveStorageTests : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "drive-" + Guid.NewGuid().ToString("N"));

        public DriveStorageTests()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", store);
        }

        public void Dispose()
        {
            Directory.Delete(store, true);
        }

        [Fact]
        public void RecentDestinationsAreKeptAcrossAReopenNewestFirst()
        {
            var older = new Destination { Title = "Office", Type = "Street", CategoryId = -1, Position = new GeoCoordinate(48.137, 11.575), Address = new Address { City = "Munich", CountryCode = "DEU" } };
            var newer = new Destination { Title = "Airport", Type = "POI", CategoryId = 9000284, Position = new GeoCoordinate(48.353, 11.786), Address = new Address { City = "Freising", StateCode = "BY" } };
            new RecentDestinationsDB().Add(older);
            Thread.Sleep(20);
            new RecentDestinationsDB().Add(newer);

            var recents = new RecentDestinationsDB().GetRecents().ToList();

            Assert.Equal(new[] { "Airport", "Office" }, recents.Select(x => x.Title));
            Assert.Equal(48.353, recents[0].Position.Latitude);
            Assert.Equal("BY", recents[0].Address.StateCode);
            Assert.Null(recents[1].Address.StateCode);
        }

        [Fact]
        public void SearchHistoryIsKeptAcrossAReopen()
        {
            SearchHistoryDB.Save(new List<SearchHistoryItem> { new SearchHistoryItem("pizza"), new SearchHistoryItem("Main Street 5") });

            var history = new List<SearchHistoryItem>();
            SearchHistoryDB.Read(history);

            Assert.Equal(new[] { "pizza", "Main Street 5" }, history.Select(x => x.ToString()));
            Assert.False(SearchHistoryDB.IsEmpty());
        }
    }

    /// <summary>
    /// Distances and durations as the program shows them.
    /// </summary>
    public class DriveUnitsTests
    {
        [Fact]
        public void DistancesAreRoundedPerUnitSystem()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("12.3" + DistanceHelper.UNIT_KILOMETERS, DistanceHelper.GetReadableDistance(12345, UnitSystem.Metric));
            Assert.Equal("640" + DistanceHelper.UNIT_METERS, DistanceHelper.GetReadableDistance(643, UnitSystem.Metric));
            Assert.Equal("7.7" + DistanceHelper.UNIT_MILES, DistanceHelper.GetReadableDistance(12345, UnitSystem.ImperialUS));
            Assert.Equal("330" + DistanceHelper.UNIT_FEET, DistanceHelper.GetReadableDistance(100, UnitSystem.ImperialUS));
            Assert.Equal("165" + DistanceHelper.UNIT_YARDS, DistanceHelper.GetReadableDistance(150, UnitSystem.ImperialUK));
        }

        [Fact]
        public void SpeedsAndDurationsAreShownInTheirUnits()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("36" + MeasureHelper.UNIT_KILOMETERSPERHOUR, MeasureHelper.GetReadableSpeed(10, true));
            Assert.Equal("22" + MeasureHelper.UNIT_MILESPERHOUR, MeasureHelper.GetReadableSpeed(10, false));
            Assert.Equal("45", MeasureHelper.GetReadableElapsedTime(45).Value);
            Assert.Equal("1:05", MeasureHelper.GetReadableTimeToDestination(3900).Value);
        }
    }
    /// <summary>
    /// Where a launch URI takes the program: the app's URI mapper with its own settings services.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class DriveUriMapperTests : IDisposable
    {
        private const string DriveTo = "/Protocol?encodedLaunchUri=";
        private readonly string store = Path.Combine(Path.GetTempPath(), "drive-uri-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceFactory services = new ServiceFactory();
        private readonly IAppSettingsService appSettings;
        private readonly UriMapper mapper;

        public DriveUriMapperTests()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", store);
            ApplicationContext.Services = services;
            ApplicationContext.Nmaa = new NmaaFactory();
            AccountManager.InitializeDisabled();
            // Offline (as stored), the commute feature's availability needs no position.
            services.Storage.AddOrUpdateValue("online", false);
            appSettings = services.AppSettings;
            var guidanceSettings = new GuidanceSettingsService(services.Storage, null, null) { NeedsWorkaroundVoiceUpdate = false };
            var myRouteAvailability = new MyRouteAvailabilityService(null, appSettings, services.NetworkInfo, ApplicationContext.Nmaa.GetMyRoute());
            // The regional licence feature is off in Features.xml, so no licence service is asked.
            mapper = new UriMapper(appSettings, ApplicationModel.Instance, guidanceSettings, null, myRouteAvailability);
        }

        public void Dispose()
        {
            // The settings stay loaded in the process: back to online, their default.
            services.Storage.AddOrUpdateValue("online", true);
            Directory.Delete(store, true);
        }

        private string Map(string launchUri)
        {
            return mapper.MapUri(new Uri(DriveTo + Uri.EscapeDataString(launchUri), UriKind.Relative)).OriginalString;
        }

        private void FirstUseDone()
        {
            appSettings.FTUNavigationLicenseShown = true;
            appSettings.FTUVoiceDownloadDone = true;
            appSettings.MyRouteFTUIntroDone = appSettings.MyRouteFTUSetupDone = appSettings.MyRouteFTUPinToStartDone = true;
        }

        [Fact]
        public void DriveToCoordinatesOpenTheRoutePreviewThatCalculatesAtOnce()
        {
            FirstUseDone();

            var page = Map("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777");

            Assert.StartsWith("/Pages/RoutePlannerPage.xaml?", page);
            Assert.Contains("forceRouteCalculation=true", page);
            Assert.Contains("destination.latitude=52.5163", page);
            Assert.Equal(page, ApplicationModel.Instance.CurrentPageUri.OriginalString);
        }

        [Fact]
        public void LatitudeOutOfRangeOpensTheErrorPageNamingIt()
        {
            FirstUseDone();

            var page = Map("ms-drive-to:?destination.latitude=95&destination.longitude=13.4");

            Assert.StartsWith("/Pages/ErrorPage.xaml?", page);
            Assert.Contains("destination.latitude", page);
        }

        [Fact]
        public void FirstUseShowsTheLicenceBeforeTheDestination()
        {
            appSettings.FTUNavigationLicenseShown = false;

            var page = Map("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777");

            Assert.StartsWith("/Pages/FTU/LicensePage.xaml", page);
        }
    }
}
