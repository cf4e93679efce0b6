// Stand-in for the vendor map engine: the places API (search, explore, suggestions, place details) over the place file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Windows.Foundation;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CydeNo.Extensions")]

namespace Nokia.CALTATO
{
    public class RequestParameters
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string ApplicationCode { get; private set; }
        public string ApplicationId { get; private set; }
        public ConnectivityMode ConnectivityMode { get; private set; }
        public CookieSupport CookieSupport { get; private set; }
        public MobilityMode MobilityMode { get; private set; }
        public TextFormat TextFormat { get; private set; }
        public uint DesiredResultCount { get; private set; }
        public uint Timeout { get; private set; }
        public void put_ApplicationCode(string value) { ApplicationCode = value; }
        public void put_ApplicationId(string value) { ApplicationId = value; }
        public void put_ConnectivityMode(ConnectivityMode value) { ConnectivityMode = value; }
        public void put_CookieSupport(CookieSupport value) { CookieSupport = value; }
        public void put_MobilityMode(MobilityMode value) { MobilityMode = value; }
        public void put_TextFormat(TextFormat value) { TextFormat = value; }
        public void put_DesiredResultCount(uint value) { DesiredResultCount = value; }
        public void put_Timeout(uint value) { Timeout = value; }
        public void AddCustomHeader(string name, string value) { headers[name] = value; }
        public string GetCustomHeader(string name) { string v; return headers.TryGetValue(name, out v) ? v : null; }
    }

    public class GeoPosition
    {
        public GeoCoordinates GeoCoordinate { get; set; }
        public double? AccuracyUncertainty { get; set; }
        public CoordinateGenerator CoordinateGenerator { get; set; }
    }

    public class LocationContext
    {
        public GeoRect MapView { get; set; }
        public double? MapAreaZoomLevel { get; set; }
        public GeoPosition SearchPosition { get; set; }
        public GeoPosition UserPosition { get; set; }

        /// <summary>Where a search is centred: the search position, the user, or the middle of the map view.</summary>
        internal IGeoCoordinates Center
        {
            get
            {
                if (SearchPosition != null && SearchPosition.GeoCoordinate != null) return SearchPosition.GeoCoordinate;
                if (UserPosition != null && UserPosition.GeoCoordinate != null) return UserPosition.GeoCoordinate;
                return MapView == null ? null : new GeoCoordinates((MapView.North + MapView.South) / 2, (MapView.East + MapView.West) / 2);
            }
        }
    }

    public interface IPlacesEventArgs { ResultStatusCode ResultStatus { get; } }

    public interface IPlacesRequest
    {
        LocationContext LocationContext { get; set; }
        RequestParameters RequestParameters { get; set; }
        void AddCustomGetRequestParameter(string key, string value);
        void ClearCustomGetRequestParameters();
        string GetAdditionalData(string key);
        ResultStatusCode BeginRequest();
        ResultStatusCode Cancel();
        string StoreState();
    }

    /// <summary>A request answered in the background from the place file.</summary>
    public class PlacesRequest : IPlacesRequest
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
        private int run;

        public LocationContext LocationContext { get; set; }
        public RequestParameters RequestParameters { get; set; }
        public void AddCustomGetRequestParameter(string key, string value) { parameters[key] = value; }
        public void ClearCustomGetRequestParameters() { parameters.Clear(); }
        public string GetAdditionalData(string key) { string v; return parameters.TryGetValue(key, out v) ? v : null; }

        public ResultStatusCode BeginRequest()
        {
            int mine = Interlocked.Increment(ref run);
            Runtime.Background(() => { var answer = Answer(); if (mine == run) Deliver(answer); });
            return ResultStatusCode.Ok;
        }

        public ResultStatusCode Cancel() { Interlocked.Increment(ref run); return ResultStatusCode.Ok; }
        public virtual string StoreState() { return JsonConvert.SerializeObject(State()); }
        internal virtual object Answer() { return null; }
        internal virtual void Deliver(object answer) { }
        internal virtual Dictionary<string, string> State() { return new Dictionary<string, string>(); }
        internal uint Count { get { return RequestParameters == null || RequestParameters.DesiredResultCount == 0 ? 10u : RequestParameters.DesiredResultCount; } }
    }

    public interface IDiscoveryResult : ILinkObject { DiscoveryResultType ResultType { get; } }

    public class DiscoveryPlaceResult : IDiscoveryResult
    {
        public DiscoveryResultType ResultType { get { return DiscoveryResultType.Place; } }
        public string Title { get; internal set; }
        public string RefId { get; internal set; }
        public string Url { get; internal set; }
        public string Vicinity { get; internal set; }
        public double? AverageRating { get; internal set; }
        public double? Distance { get; internal set; }
        public bool Sponsored { get { return false; } }
        public GeoCoordinates GeoCoordinate { get; internal set; }
        public GeoRect BoundingBox { get; internal set; }
        public ICategory Category { get; internal set; }
        public PlaceDetailsRequest PlaceDetailsRequest { get { return new PlaceDetailsRequest { PlaceId = RefId }; } }
        public string Id { get { return RefId; } }
        public string Name { get { return Title; } }
        public string Type { get { return "place"; } }
        public string Link { get { return Url; } }
        public IconInfo IconInfo { get { return null; } }
    }

    public interface IDiscoveryFilterCriteriaResult : IDiscoveryResult
    {
        DiscoveryRequest DiscoveryRequest { get; }
        double? Weight { get; }
    }

    /// <summary>A category of the places found by an explore: its request explores that category.</summary>
    public class DiscoveryFilterCriteriaResult : IDiscoveryFilterCriteriaResult
    {
        public DiscoveryResultType ResultType { get { return DiscoveryResultType.Discovery; } }
        public DiscoveryRequest DiscoveryRequest { get; internal set; }
        public double? Weight { get; internal set; }
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Type { get { return "category"; } }
        public string Link { get { return "category:" + Id; } }
        public IconInfo IconInfo { get; internal set; }
    }

    public class DiscoveryResultContext
    {
        public string Title { get; internal set; }
        public GeoCoordinates GeoCoordinate { get; internal set; }
        public GeoRect BoundingBox { get; internal set; }
        internal Address Address { get; set; }
        public bool Moved { get; internal set; }
    }

    public class DiscoveryEventArgs : IPlacesEventArgs
    {
        public ResultStatusCode ResultStatus { get; internal set; }
        public IList<IDiscoveryResult> Results { get; internal set; }
        public DiscoveryResultContext ResultsContext { get; internal set; }
        public bool HasMorePages { get { return NextPageRequest != null; } }
        public DiscoveryRequest NextPageRequest { get; internal set; }
    }

    /// <summary>
    /// Search (places whose text holds every word of the query) or explore (places of the filter's
    /// categories within the context's map view), nearest to the location context first, a page of the desired count at a time;
    /// an explore of all categories also answers, on its first page, the categories of that page's places.
    /// An empty search query answers InvalidParameters; no match answers Ok with no results.
    /// </summary>
    public class DiscoveryRequest : PlacesRequest
    {
        public string QueryString { get; set; }
        public CategoryFilter CategoryFilter { get; set; }
        public DiscoveryRequestType Type { get; internal set; }
        internal int Offset { get; set; }
        public event TypedEventHandler<DiscoveryRequest, DiscoveryEventArgs> ResultReady;

        internal override object Answer()
        {
            var center = LocationContext == null ? null : LocationContext.Center;
            if (Type == DiscoveryRequestType.Search && string.IsNullOrWhiteSpace(QueryString))
                return new DiscoveryEventArgs { ResultStatus = ResultStatusCode.InvalidParameters, Results = new List<IDiscoveryResult>() };
            var ids = CategoryFilter == null ? new List<string>() : CategoryFilter.Categories.Select(c => c.Id).ToList();
            var area = Type == DiscoveryRequestType.Search || LocationContext == null ? null : LocationContext.MapView;
            var found = World.Search(Type == DiscoveryRequestType.Search ? QueryString : string.Empty, center, null)
                .Where(p => (ids.Count == 0 || ids.Contains(p.Category)) && (area == null || (p.Latitude <= area.North && p.Latitude >= area.South && p.Longitude >= area.West && p.Longitude <= area.East))).ToList();
            var page = found.Skip(Offset).Take((int)Count).Select(p => (IDiscoveryResult)new DiscoveryPlaceResult
            {
                Title = p.Name, RefId = World.Places.IndexOf(p).ToString(), Url = "place:" + World.Places.IndexOf(p),
                Vicinity = p.Street + " " + p.House + ", " + p.City, GeoCoordinate = p.Coordinates, BoundingBox = GeoRect.Around(new[] { p.Coordinates }),
                Distance = center == null ? (double?)null : center.DistanceTo(p.Coordinates), Category = Categories.Of(p.Category)
            }).ToList();
            var args = new DiscoveryEventArgs
            {
                ResultStatus = ResultStatusCode.Ok, Results = page,
                ResultsContext = new DiscoveryResultContext
                {
                    Title = QueryString, GeoCoordinate = center == null ? null : new GeoCoordinates(center.Latitude, center.Longitude),
                    // the area of the center and the results shown
                    BoundingBox = GeoRect.Around(page.Select(r => (IGeoCoordinates)((DiscoveryPlaceResult)r).GeoCoordinate).Concat(center == null ? new IGeoCoordinates[0] : new[] { center })) ?? new GeoRect()
                }
            };
            if (Offset + page.Count < found.Count)
                args.NextPageRequest = new DiscoveryRequest { QueryString = QueryString, CategoryFilter = CategoryFilter, Type = Type, LocationContext = LocationContext, RequestParameters = RequestParameters, Offset = Offset + page.Count };
            if (Type != DiscoveryRequestType.Search && ids.Count == 0 && Offset == 0)
                page.AddRange(found.Take((int)Count).GroupBy(p => p.Category).Select(g =>
                {
                    var filter = new CategoryFilter();
                    filter.Add(Categories.Of(g.Key));
                    var category = filter.Categories[0];
                    return (IDiscoveryResult)new DiscoveryFilterCriteriaResult
                    {
                        Id = category.Id, Name = category.Name, IconInfo = category.IconInfo, Weight = g.Count(),
                        DiscoveryRequest = new DiscoveryRequest { Type = Type, CategoryFilter = filter, LocationContext = LocationContext, RequestParameters = RequestParameters }
                    };
                }));
            return args;
        }

        internal override void Deliver(object answer) { var h = ResultReady; if (h != null) h(this, (DiscoveryEventArgs)answer); }

        internal override Dictionary<string, string> State()
        {
            var categories = CategoryFilter == null ? string.Empty : string.Join(",", CategoryFilter.Categories.Select(c => c.Id));
            return new Dictionary<string, string> { { "q", QueryString ?? string.Empty }, { "type", Type.ToString() }, { "offset", Offset.ToString() }, { "categories", categories } };
        }
    }

    public class TextSuggestionEventArgs : IPlacesEventArgs
    {
        public ResultStatusCode ResultStatus { get; internal set; }
        public IReadOnlyList<string> Results { get; internal set; }
    }

    /// <summary>Suggestions: the names and cities of the place file that start with the query, nearest first.</summary>
    public class TextSuggestionRequest : PlacesRequest
    {
        public string QueryString { get; private set; }
        public void put_QueryString(string value) { QueryString = value; }
        public event TypedEventHandler<TextSuggestionRequest, TextSuggestionEventArgs> ResultReady;

        internal override object Answer()
        {
            if (string.IsNullOrWhiteSpace(QueryString))
                return new TextSuggestionEventArgs { ResultStatus = ResultStatusCode.InvalidParameters, Results = new List<string>() };
            var q = QueryString.Trim();
            var center = LocationContext == null ? null : LocationContext.Center;
            var places = center == null ? World.Places : World.Places.OrderBy(p => center.DistanceTo(p.Coordinates)).ToList();
            var found = places.SelectMany(p => new[] { p.Name, p.City })
                .Where(s => s.StartsWith(q, StringComparison.OrdinalIgnoreCase) || s.Split(' ').Any(w => w.StartsWith(q, StringComparison.OrdinalIgnoreCase)))
                .Distinct().Take((int)Count).ToList();
            return new TextSuggestionEventArgs { ResultStatus = found.Count == 0 ? ResultStatusCode.NotFound : ResultStatusCode.Ok, Results = found };
        }

        internal override void Deliver(object answer) { var h = ResultReady; if (h != null) h(this, (TextSuggestionEventArgs)answer); }
    }

    public class PlaceLocation
    {
        public string Id { get; internal set; }
        public string Label { get; internal set; }
        public GeoCoordinates GeoCoordinate { get; internal set; }
        public GeoRect BoundingBox { get; internal set; }
        internal Address Address { get; set; }
    }

    public interface IContactDetail { string Type { get; } string Label { get; } string Value { get; } }
    public class ContactDetail : IContactDetail { public string Type { get; internal set; } public string Label { get; internal set; } public string Value { get; internal set; } }
    public interface IPlaceAttribute { string Id { get; } string Label { get; } string Text { get; } }
    public class PlaceAttribute : IPlaceAttribute { public string Id { get; internal set; } public string Label { get; internal set; } public string Text { get; internal set; } }

    public interface ILinkObject { string Id { get; } string Name { get; } string Type { get; } string Link { get; } IconInfo IconInfo { get; } }
    public class LinkObject : ILinkObject { public string Id { get; internal set; } public string Name { get; internal set; } public string Type { get; internal set; } public string Link { get; internal set; } public IconInfo IconInfo { get; internal set; } }

    public class Ratings { public double Average { get; internal set; } public uint Count { get; internal set; } }

    public interface IMedia { string Attribution { get; } ILinkObject Supplier { get; } ILinkObject Via { get; } }
    public class Media : IMedia { public string Attribution { get; internal set; } public ILinkObject Supplier { get; internal set; } public ILinkObject Via { get; internal set; } }
    /// <summary>An image of a place (places wrappers only, like Address).</summary>
    internal class Image : Media
    {
        public ImageDimensions Dimensions { get; set; }
        public string Id { get; set; }
        public string Url { get; set; }
        public ILinkObject User { get; set; }
    }
    public class Editorial : Media { public string Description { get; internal set; } public string Language { get; internal set; } }
    public class Review : Media
    {
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        public string Language { get; internal set; }
        public string Date { get; internal set; }
        public double? Rating { get; internal set; }
        public ILinkObject User { get; internal set; }
    }

    public class MediaCreateInfo { public string Title { get; internal set; } public string Type { get; internal set; } public string Url { get; internal set; } public string Method { get; internal set; } }

    public class MediaCollectionPage
    {
        public MediaCollectionType Type { get; internal set; }
        public IList<IMedia> Items { get; internal set; }
        public uint? Available { get; internal set; }
        public uint? Offset { get; internal set; }
        public bool HasMorePages { get { return NextPageRequest != null; } }
        public MediaCollectionPageRequest NextPageRequest { get; internal set; }
        public MediaCreateInfo CreateInfo { get; internal set; }
    }

    public class MediaCollectionPageEventArgs : IPlacesEventArgs
    {
        public ResultStatusCode ResultStatus { get; internal set; }
        public MediaCollectionPage MediaCollectionPage { get; internal set; }
    }

    public interface IMediaCollectionPageRequest : IPlacesRequest
    {
        event TypedEventHandler<MediaCollectionPageRequest, MediaCollectionPageEventArgs> ResultReady;
    }

    /// <summary>Further media of a place: the place file holds none, so a page is empty.</summary>
    public class MediaCollectionPageRequest : PlacesRequest, IMediaCollectionPageRequest
    {
        public MediaCollectionType Type { get; internal set; }
        public event TypedEventHandler<MediaCollectionPageRequest, MediaCollectionPageEventArgs> ResultReady;
        internal override object Answer() { return new MediaCollectionPageEventArgs { ResultStatus = ResultStatusCode.Ok, MediaCollectionPage = new MediaCollectionPage { Type = Type, Items = new List<IMedia>(), Available = 0, Offset = 0 } }; }
        internal override void Deliver(object answer) { var h = ResultReady; if (h != null) h(this, (MediaCollectionPageEventArgs)answer); }
    }

    public class PlaceDetails
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string ViewUri { get; internal set; }
        public string Attribution { get; internal set; }
        public PlaceLocation Location { get; internal set; }
        public IList<ICategory> Categories { get; internal set; }
        public IconInfo IconInfo { get; internal set; }
        public IList<IContactDetail> ContactDetails { get; internal set; }
        public IList<IPlaceAttribute> Attributes { get; internal set; }
        public IReadOnlyDictionary<string, IReadOnlyList<string>> AlternativeNames { get; internal set; }
        public Ratings Ratings { get; internal set; }
        public MediaCollectionPage Images { get; internal set; }
        public MediaCollectionPage Reviews { get; internal set; }
        public MediaCollectionPage Editorials { get; internal set; }
        public IDictionary<string, ILinkObject> Related { get; internal set; }
        public ILinkObject Supplier { get; internal set; }
    }

    public class PlaceDetailsEventArgs : IPlacesEventArgs
    {
        public ResultStatusCode ResultStatus { get; internal set; }
        public PlaceDetails PlaceDetails { get; internal set; }
    }

    /// <summary>The details of one place of the place file (by its id); an unknown id answers NotFound.</summary>
    public class PlaceDetailsRequest : PlacesRequest
    {
        public PlaceDetailsRequest() { ImageDimensions = new ImageDimensions(); }
        internal string PlaceId { get; set; }
        internal string ServerUrl { get; set; }
        public ImageDimensions ImageDimensions { get; private set; }
        public event TypedEventHandler<PlaceDetailsRequest, PlaceDetailsEventArgs> ResultReady;

        internal override object Answer()
        {
            int i;
            if (!int.TryParse((PlaceId ?? string.Empty).Replace("place:", string.Empty), out i) || i < 0 || i >= World.Places.Count)
                return new PlaceDetailsEventArgs { ResultStatus = ResultStatusCode.NotFound };
            var p = World.Places[i];
            // a page with no media; its create info is where the app posts new media of the place (none for editorials)
            Func<MediaCollectionType, string, MediaCollectionPage> empty = (t, media) => new MediaCollectionPage
            {
                Type = t, Items = new List<IMedia>(), Available = 0, Offset = 0,
                CreateInfo = media == null || string.IsNullOrEmpty(ServerUrl)
                    ? new MediaCreateInfo { Title = string.Empty, Type = string.Empty, Url = string.Empty, Method = string.Empty }
                    : new MediaCreateInfo { Title = media, Type = media, Url = ServerUrl.TrimEnd('/') + "/places/" + i + "/media/" + media, Method = "POST" }
            };
            var details = new PlaceDetails
            {
                // no web page of the place to view or share (the app then shares the place's position)
                Id = i.ToString(), Name = p.Name, ViewUri = string.Empty,
                Location = new PlaceLocation { Id = i.ToString(), Label = p.Name, GeoCoordinate = p.Coordinates, BoundingBox = GeoRect.Around(new[] { p.Coordinates }), Address = new Address(p) },
                Categories = new List<ICategory> { Categories.Of(p.Category) }, ContactDetails = new List<IContactDetail>(),
                Attributes = new List<IPlaceAttribute>(), AlternativeNames = new Dictionary<string, IReadOnlyList<string>>(),
                Ratings = new Ratings(), Images = empty(MediaCollectionType.MediaCollectionTypeImage, "images"), Reviews = empty(MediaCollectionType.MediaCollectionTypeReview, "reviews"),
                Editorials = empty(MediaCollectionType.MediaCollectionTypeEditorial, null), Related = new Dictionary<string, ILinkObject>(),
                // every place comes from the place file
                Supplier = new LinkObject { Id = "places.json", Name = "Place file", Type = "supplier", Link = string.Empty }
            };
            return new PlaceDetailsEventArgs { ResultStatus = ResultStatusCode.Ok, PlaceDetails = details };
        }

        internal override void Deliver(object answer) { var h = ResultReady; if (h != null) h(this, (PlaceDetailsEventArgs)answer); }
        internal override Dictionary<string, string> State() { return new Dictionary<string, string> { { "id", PlaceId } }; }
    }

    /// <summary>Image sizes asked for with place details.</summary>
    public class ImageDimensions
    {
        private readonly List<Tuple<uint, uint>> sizes = new List<Tuple<uint, uint>>();
        public uint Count { get { return (uint)sizes.Count; } }
        public void AddDimension(uint width, uint height) { sizes.Add(Tuple.Create(width, height)); }
        public void Reset() { sizes.Clear(); }
        public string GetDimension(uint index, out uint width, out uint height) { width = sizes[(int)index].Item1; height = sizes[(int)index].Item2; return width + "x" + height; }
        public string GetDimensionUrl(uint width, uint height) { return "w" + width + "-h" + height; }
    }

    /// <summary>An icon of a place or category; its content comes from nowhere in the stand-in, so none is available.</summary>
    public class IconInfo
    {
        public string Uid { get; internal set; }
        public string Url { get; internal set; }
        public string Badge { get; set; }
        public string Format { get; set; }
        public string IconGroup { get; set; }
        public string Size { get; set; }
        public string Theme { get; set; }
        public string Usage { get; set; }
        public bool IsContentAvailable { get { return false; } }
        public byte[] GetContent() { return null; }
        public string StoreState() { return JsonConvert.SerializeObject(this); }
    }

    public class Icons
    {
        public IconInfo CreateCustomIconInfo(string uid, string url) { return new IconInfo { Uid = uid, Url = url }; }
        public IconInfo CreateServiceIconInfo(string uid) { return new IconInfo { Uid = uid, Url = "icon:" + uid }; }
        public IconInfo RestoreIconInfo(string state) { return JsonConvert.DeserializeObject<IconInfo>(state); }
    }

    public interface ICategory
    {
        string Id { get; }
        string Name { get; }
        IconInfo IconInfo { get; }
        IList<ICategory> Children { get; }
        string StoreState();
    }

    internal class Category : ICategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IconInfo IconInfo { get; set; }
        public IList<ICategory> Children { get; set; }
        public string StoreState() { return Id; }
    }

    /// <summary>The category tree: the root and the top categories of the place file.</summary>
    public class Categories
    {
        private static readonly string[] Top = { "accommodation", "administrative-areas-buildings", "eat-drink", "going-out", "leisure-outdoor", "natural-geographical", "shopping", "sights-museums", "transport", "petrol-station", "business-services" };

        internal static ICategory Of(string id)
        {
            return new Category { Id = id, Name = string.Join(" ", id.Split('-').Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1))), IconInfo = new IconInfo { Uid = id }, Children = new List<ICategory>() };
        }

        public ICategory RootCategory { get { var root = (Category)Of("root"); root.Children = Top.Select(Of).ToList(); return root; } }
        public ICategory Accommodation { get { return Of("accommodation"); } }
        public ICategory AdministrativeAreasBuildings { get { return Of("administrative-areas-buildings"); } }
        public ICategory EatDrink { get { return Of("eat-drink"); } }
        public ICategory GoingOut { get { return Of("going-out"); } }
        public ICategory LeisureOutdoor { get { return Of("leisure-outdoor"); } }
        public ICategory NaturalGeographical { get { return Of("natural-geographical"); } }
        public ICategory Shopping { get { return Of("shopping"); } }
        public ICategory SightsMuseums { get { return Of("sights-museums"); } }
        public ICategory Transport { get { return Of("transport"); } }
        public ICategory CreateCategory(string id) { return Of(id); }
        public ICategory RestoreCategory(string state) { return Of(state); }
        public string GetNearestSupportedLanguage(string language) { return "en"; }
    }

    public class CategoryFilter
    {
        private readonly List<ICategory> categories = new List<ICategory>();
        public IList<ICategory> Categories { get { return categories; } }
        public void Add(ICategory category) { categories.Add(category); }
        public void Remove(ICategory category) { categories.RemoveAll(c => c.Id == category.Id); }
    }

    /// <summary>The entry of the places API: makes the requests.</summary>
    public class PlacesApi
    {
        public PlacesApi(RequestParameters parameters)
        {
            DefaultRequestParameters = parameters;
            Categories = new Categories();
            Icons = new Icons();
        }

        public Categories Categories { get; private set; }
        public Icons Icons { get; private set; }
        public RequestParameters DefaultRequestParameters { get; private set; }
        public string PlacesAssetsServerUrl { get; private set; }
        public string PlacesApiServerUrl { get; private set; }
        public void put_DefaultRequestParameters(RequestParameters value) { DefaultRequestParameters = value; }
        public void put_PlacesAssetsServerUrl(string value) { PlacesAssetsServerUrl = value; }
        public void SetPlacesApiServerUrl(string value) { PlacesApiServerUrl = value; }

        public DiscoveryRequest CreateSearchRequest(string term, LocationContext context)
        {
            return new DiscoveryRequest { Type = DiscoveryRequestType.Search, QueryString = term, LocationContext = context, RequestParameters = DefaultRequestParameters };
        }

        public DiscoveryRequest CreateExploreRequest(DiscoveryRequestType type, CategoryFilter filter, LocationContext context)
        {
            return new DiscoveryRequest { Type = type, CategoryFilter = filter, LocationContext = context, RequestParameters = DefaultRequestParameters };
        }

        /// <summary>An explore request from a URL of an earlier answer (its query follows "q=").</summary>
        public DiscoveryRequest CreateExploreRequest(string url, LocationContext context)
        {
            int q = (url ?? string.Empty).IndexOf("q=", StringComparison.Ordinal);
            return new DiscoveryRequest { Type = q < 0 ? DiscoveryRequestType.Explore : DiscoveryRequestType.Search, QueryString = q < 0 ? null : Uri.UnescapeDataString(url.Substring(q + 2).Split('&')[0]), LocationContext = context, RequestParameters = DefaultRequestParameters };
        }

        public TextSuggestionRequest CreateTextSuggestionRequest(string term, LocationContext context)
        {
            var r = new TextSuggestionRequest { LocationContext = context, RequestParameters = DefaultRequestParameters };
            r.put_QueryString(term);
            return r;
        }

        public PlaceDetailsRequest CreatePlaceDetailsRequest(string id) { return new PlaceDetailsRequest { PlaceId = id, ServerUrl = PlacesApiServerUrl, RequestParameters = DefaultRequestParameters }; }
        public PlaceDetailsRequest CreatePlaceDetailsRequestFromUrl(string url) { return CreatePlaceDetailsRequest(url); }
        public UpdateManager CreateUpdateManager() { return new UpdateManager(); }

        public DiscoveryRequest RestoreDiscoveryRequest(LocationContext context, string state)
        {
            var s = JsonConvert.DeserializeObject<Dictionary<string, string>>(state);
            var filter = new CategoryFilter();
            string categories;
            if (s.TryGetValue("categories", out categories))
                foreach (var id in categories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) filter.Add(Categories.RestoreCategory(id));
            return new DiscoveryRequest { QueryString = s["q"], Type = (DiscoveryRequestType)Enum.Parse(typeof(DiscoveryRequestType), s["type"]), Offset = int.Parse(s["offset"]), CategoryFilter = filter, LocationContext = context, RequestParameters = DefaultRequestParameters };
        }

        public MediaCollectionPageRequest RestoreMediaCollectionPageRequest(string state) { return new MediaCollectionPageRequest { RequestParameters = DefaultRequestParameters }; }
        public PlaceDetailsRequest RestorePlaceDetailsRequest(string state) { return CreatePlaceDetailsRequest(JsonConvert.DeserializeObject<Dictionary<string, string>>(state)["id"]); }
    }
}
