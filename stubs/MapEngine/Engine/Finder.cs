// Stand-in for the vendor map engine: the finder (geocoding, reverse geocoding, place search) over the place file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Nokia.CALTATO
{
    public interface ILocation
    {
        LocationType Type { get; }
        IGeoCoordinates GeoCoordinate { get; }
        string PlaceName { get; }
        string PlaceCategory { get; }
        string PlaceCategoryId { get; }
        string HouseNumber { get; }
        string StreetName { get; }
        string NeighborhoodName { get; }
        string DistrictName { get; }
        string TownshipName { get; }
        string CityName { get; }
        string PostalCode { get; }
        string StateName { get; }
        string StateCode { get; }
        string CountryName { get; }
        string CountryCode { get; }
    }

    /// <summary>A finder result made from a place of the place file: the place itself, or its address.</summary>
    internal class Location : ILocation
    {
        internal Location(PlaceRecord p, bool withPlace, IGeoCoordinates at = null)
        {
            Type = withPlace ? LocationType.LT_PLACE : LocationType.LT_ADDRESS;
            GeoCoordinate = at ?? p.Coordinates;
            if (withPlace)
            {
                PlaceName = p.Name;
                PlaceCategory = p.Category;
                PlaceCategoryId = p.Category;
            }
            HouseNumber = p.House;
            StreetName = p.Street;
            DistrictName = p.District;
            NeighborhoodName = p.District;
            TownshipName = p.District;
            CityName = p.City;
            PostalCode = p.PostalCode;
            StateName = p.State;
            StateCode = p.StateCode;
            CountryName = p.Country;
            CountryCode = p.CountryCode;
        }

        public LocationType Type { get; private set; }
        public IGeoCoordinates GeoCoordinate { get; private set; }
        public string PlaceName { get; private set; }
        public string PlaceCategory { get; private set; }
        public string PlaceCategoryId { get; private set; }
        public string HouseNumber { get; private set; }
        public string StreetName { get; private set; }
        public string NeighborhoodName { get; private set; }
        public string DistrictName { get; private set; }
        public string TownshipName { get; private set; }
        public string CityName { get; private set; }
        public string PostalCode { get; private set; }
        public string StateName { get; private set; }
        public string StateCode { get; private set; }
        public string CountryName { get; private set; }
        public string CountryCode { get; private set; }
    }

    /// <summary>A request of the finder; each gets its own id.</summary>
    public abstract class FinderRequest
    {
        private static int lastId;
        protected FinderRequest() { Id = (uint)Interlocked.Increment(ref lastId); }
        public uint Id { get; private set; }
        internal abstract IList<ILocation> Answer(out FinderError error);
    }

    public interface IReverseGeocodeRequest
    {
        uint Id { get; }
        SearchType SearchType { get; }
        IGeoCoordinates Position { get; }
    }

    /// <summary>Address of a point on the roads, at that point: the address of the place of the place file nearest to it if close enough, else that place's city and country.</summary>
    public class ReverseGeocodeRequest : FinderRequest, IReverseGeocodeRequest
    {
        public ReverseGeocodeRequest(SearchType searchType, GeoCoordinates position)
        {
            SearchType = searchType;
            Position = position;
        }

        public SearchType SearchType { get; private set; }
        public IGeoCoordinates Position { get; private set; }

        internal override IList<ILocation> Answer(out FinderError error)
        {
            if (!World.OnRoads(Position))
            {
                error = FinderError.NoResults;
                return new List<ILocation>();
            }
            error = FinderError.None;
            var place = World.NearestPlace(Position);
            if (World.DistanceToNearest(Position) > World.AddressReach)
                place = new PlaceRecord
                {
                    Name = string.Empty, Category = string.Empty, Street = string.Empty, House = string.Empty, PostalCode = string.Empty, District = string.Empty,
                    City = place.City, State = place.State, StateCode = place.StateCode, Country = place.Country, CountryCode = place.CountryCode,
                    Latitude = Position.Latitude, Longitude = Position.Longitude
                };
            return new List<ILocation> { new Location(place, false, Position) };
        }
    }

    /// <summary>Places matching a text (and category) around a center, within a radius.</summary>
    public class PlaceGeocodeRequest : FinderRequest
    {
        public PlaceGeocodeRequest(SearchType searchType, string searchTerm, string searchCategory, PlaceSearchType searchAreaType,
            GeoCoordinates searchAreaCenter, uint searchRadius, uint maxResultsCount, bool desiredDetailsData, int sessionID)
        {
            SearchType = searchType;
            SearchTerm = searchTerm;
            SearchCategory = searchCategory;
            SearchAreaCenter = searchAreaCenter;
            SearchRadius = searchRadius;
            MaxResultsCount = maxResultsCount;
        }

        public SearchType SearchType { get; private set; }
        public string SearchTerm { get; private set; }
        public string SearchCategory { get; private set; }
        public IGeoCoordinates SearchAreaCenter { get; private set; }
        public uint SearchRadius { get; private set; }
        public uint MaxResultsCount { get; private set; }

        internal override IList<ILocation> Answer(out FinderError error)
        {
            if (string.IsNullOrWhiteSpace(SearchTerm) && string.IsNullOrEmpty(SearchCategory))
            {
                error = FinderError.NoResults;
                return new List<ILocation>();
            }
            var found = World.Search(SearchTerm, SearchAreaCenter, SearchCategory)
                .Where(p => SearchAreaCenter == null || SearchRadius == 0 || SearchAreaCenter.DistanceTo(p.Coordinates) <= SearchRadius)
                .Take(MaxResultsCount == 0 ? int.MaxValue : (int)MaxResultsCount)
                .Select(p => (ILocation)new Location(p, true)).ToList();
            error = FinderError.None;
            return found;
        }
    }

    public interface IFinderResultArgs
    {
        uint Id { get; }
        FinderError ErrorCode { get; }
        IList<ILocation> Results { get; }
    }

    internal class FinderResultArgs : IFinderResultArgs
    {
        public uint Id { get; set; }
        public FinderError ErrorCode { get; set; }
        public IList<ILocation> Results { get; set; }
    }

    public interface IFinder
    {
        FinderRetryMode RetryMode { get; set; }
        int OfflineSwitchTimeout { get; set; }
        event TypedEventHandler<IFinder, IFinderResultArgs> ResultAvailableEvent;
        void DoRequest(ReverseGeocodeRequest request);
        void DoRequest(IReverseGeocodeRequest request);
        void DoRequest(PlaceGeocodeRequest request);
        void Cancel();
        void Cancel(ReverseGeocodeRequest request);
        void CancelAll();
    }

    /// <summary>
    /// Answers requests in the background and raises ResultAvailableEvent with the request's id. A
    /// search with no match comes back empty with no error, a point off the roads or an empty search
    /// with FinderError.NoResults; a cancelled one with RequestCanceled.
    /// </summary>
    public class Finder : IFinder
    {
        private readonly HashSet<uint> cancelled = new HashSet<uint>();
        private readonly HashSet<uint> pending = new HashSet<uint>();

        public FinderRetryMode RetryMode { get; set; }
        public int OfflineSwitchTimeout { get; set; }
        public event TypedEventHandler<IFinder, IFinderResultArgs> ResultAvailableEvent;

        public void DoRequest(ReverseGeocodeRequest request) { Run(request); }
        public void DoRequest(IReverseGeocodeRequest request) { Run((FinderRequest)request); }
        public void DoRequest(PlaceGeocodeRequest request) { Run(request); }

        private void Run(FinderRequest request)
        {
            lock (pending) pending.Add(request.Id);
            Runtime.Background(() =>
            {
                FinderError error;
                var results = request.Answer(out error);
                lock (pending)
                {
                    pending.Remove(request.Id);
                    if (cancelled.Remove(request.Id))
                    {
                        error = FinderError.RequestCanceled;
                        results = new List<ILocation>();
                    }
                }
                var h = ResultAvailableEvent;
                if (h != null) h(this, new FinderResultArgs { Id = request.Id, ErrorCode = error, Results = results });
            });
        }

        public void Cancel() { CancelAll(); }
        public void Cancel(ReverseGeocodeRequest request) { lock (pending) if (pending.Contains(request.Id)) cancelled.Add(request.Id); }
        public void CancelAll() { lock (pending) cancelled.UnionWith(pending); }
    }
}
