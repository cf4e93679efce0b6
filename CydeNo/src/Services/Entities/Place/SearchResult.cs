using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld;
using CydeNo.OneWorld.ImageService.Transforms;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.UIComponents.InfoBubble.Data;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    ///     Contains information related to a place found by discovery search operation
    ///     that can be displayed as a search result and used to obtain more detailed
    ///     information.
    /// </summary>
    [KnownType(typeof (Place))]
    [KnownType(typeof (AdPlace))]
    public class SearchResult : Link, IEquatable<SearchResult>, INotifyPropertyChanged
    {       
        public const string ListIconDarkPng = ".wp8_dark.list.png";

        public const string ListIconLightPng = ".wp8_light.list.png";

        public const string MapIconDarkPng = ".wp8.map.png";

        public const string MapIconLightPng = ".wp8.map.png";

        /// <summary>
        /// Matches &lt;br&gt;, &lt;br/&gt; and &lt;br /&gt; in any case. AddressFormatted uses it
        /// to turn line breaks in the vicinity text into Environment.NewLine.
        /// </summary>
        private static readonly Regex CleanHtmlRegex = new Regex("<br\\s?/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private int distance;
        private string favoriteTitle;
        private string title;
        private string vicinity;      
        private Address address;
        private Category[] categories;
        private double[] boundingCoordinates;
        private int favoriteId;
        private IList<Collection> collections;
        private bool isMyPosition;
        private LocationRectangle boundingBox;

        /// <summary>
        ///     Occurs wheh a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Marks this as my position
        /// </summary>
        public bool IsMyPosition
        {
            get { return isMyPosition; }
            set
            {
                if (isMyPosition != value)
                {
                    isMyPosition = value;
                    OnPropertyChanged("IsMyPosition");
                }
            }
        }

        /// <summary>
        /// Indicates if the place is preserved on service call
        /// </summary>
        public bool IsPreserved { get; set; }

        /// <summary>
        ///     Gets or sets this FavoriteId.
        /// </summary>
        /// <value>
        ///     This FavoriteId.
        /// </value>
        public int FavoriteId
        {
            get { return favoriteId; }
            set
            {
                // IsFavorite is derived from FavoriteId, so a change must also notify IsFavorite.
                // Zero or any negative value means not a favourite.
                if (favoriteId == value)
                    return;
                favoriteId = value;
                OnPropertyChanged("FavoriteId");
                OnPropertyChanged("IsFavorite");
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is a favorite place.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is favorite; otherwise, <c>false</c>.
        /// </value>
        public bool IsFavorite
        {
            get { return FavoriteId > 0; }
        }

        /// <summary>
        ///     Gets or sets the title of this place result.
        ///     Usually corresponds to the place name.
        /// </summary>
        /// <value>
        ///     The title.
        /// </value>
        public override string Title
        {
            get { return title; }
            set
            {
                // Null and empty count as the same value, so switching between them stores nothing
                // and raises no notification. PlaceTitle falls back to this title, so it is
                // notified too.
                if ((string.IsNullOrEmpty(title) && string.IsNullOrEmpty(value))
                    || (title != null && title == value))
                    return;

                title = value;
                OnPropertyChanged("Title");
                OnPropertyChanged("PlaceTitle");
            }
        }

        /// <summary>
        ///     Gets the title of the place in the favorite properties, but if not available, gets
        ///     the title. The PlaceTitle value is used as a Text property on search and favorite lists.
        /// </summary>
        public string PlaceTitle
        {
            get
            {
                // Example: a place with FavoriteId 3, title "Cafe" and favourite title "Home"
                // shows "Home". With FavoriteId 0 it shows "Cafe", even though a favourite title
                // is set.
                if (!IsFavorite || string.IsNullOrEmpty(favoriteTitle))
                {
                    return title;
                }

                return favoriteTitle;
            }
        }

        /// <summary>
        /// Gets the place title first letter
        /// </summary>
        public string Key
        {
            get
            {
                // A null or empty title gives an empty key rather than failing in Substring.
                if (!string.IsNullOrEmpty(PlaceTitle))
                {
                    return PlaceTitle.Substring(0, 1);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the title given by the user to this place result.
        ///     Usually corresponds to the name of a favorite place.
        /// </summary>
        /// <value>
        ///     The title.
        /// </value>
        public string FavoriteTitle
        {
            get { return favoriteTitle; }
            set
            {
                // Follows the same null-and-empty rule as Title.
                if ((string.IsNullOrEmpty(favoriteTitle) && string.IsNullOrEmpty(value))
                    || (favoriteTitle != null && favoriteTitle == value))
                    return;

                favoriteTitle = value;
                OnPropertyChanged("FavoriteTitle");
                OnPropertyChanged("PlaceTitle");
                OnPropertyChanged("IsPanAndScanPlace");
            }
        }

        /// <summary>
        /// List of collections for a Place Search Result for now it is only populated when retrieving the favourites
        /// </summary>
        public IList<Collection> Collections
        {
            get { return collections; }
            set
            {
                // There is no equality check here, so every assignment raises a notification, even
                // of the same list.
                collections = value;
                OnPropertyChanged("Collections");
            }
        }

        /// <summary>
        /// Flag that indicates if this place was saved with a overriden title
        /// </summary>
        public bool HasOverridenTitle { get; set; }

        /// <summary>
        ///     Gets or sets the position.
        /// </summary>
        /// <value>
        ///     The position.
        /// </value>
        public GeoCoordinate Location { get; set; }

        /// <summary>
        /// Gets or sets this Place BoundingBox.
        /// </summary>
        /// <value>
        /// The bounding box.
        /// </value>
        [IgnoreDataMember]
        public LocationRectangle BoundingBox
        {
            get
            {
                return boundingBox;
            }
            set
            {
                // The box is never stored directly. It goes through BoundingCoordinates so the
                // array and the rectangle stay in step. If the converted array is null or not four
                // long, that setter ignores it and the previous box stays.
                BoundingCoordinates = MapMathHelper.BoundingBoxToDoubleArray(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the BoundingBox property has a pair of valid coordinates (N/S/W/E).
        /// </summary>
        /// <value>
        /// <c>true</c> if the BoundingBox has a valid pair of coordinates (N/S/W/E); otherwise, <c>false</c>.
        /// </value>
        [IgnoreDataMember]
        public bool IsBoundingBoxValid
        {
            get { return MapMathHelper.IsLocationRectangleValid(boundingBox); }
        }

        /// <summary>
        /// Gets or sets the bounding coodinates used to calcualte the rectangle.
        /// Use this to set the bounding box through the entities without calling .ToString() of <see cref="BoundingBox"/>.
        /// </summary>
        /// <value>
        /// The bounding coordinates.
        /// </value>
        public double[] BoundingCoordinates
        {
            get
            {
                return boundingCoordinates;
            }
            set
            {
                // Anything other than exactly four values is silently ignored. Values are copied
                // into an array this instance owns, so later changes to the caller's array don't
                // move the box. Callers holding the array from the getter do see later updates.
                if (value != null && value.Length == 4)
                {
                    boundingCoordinates = boundingCoordinates ?? new double[4];

                    boundingCoordinates[0] = value[0];
                    boundingCoordinates[1] = value[1];
                    boundingCoordinates[2] = value[2];
                    boundingCoordinates[3] = value[3];
                    // This is the only place the rectangle is rebuilt. BoundingBox is marked
                    // IgnoreDataMember, so these four values are what carries the box.
                    boundingBox = MapMathHelper.CreateBoundingRectangle(boundingCoordinates[0], boundingCoordinates[1], boundingCoordinates[2], boundingCoordinates[3]);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the address.
        /// </summary>
        /// <value>
        ///     The address.
        /// </value>
        public Address Address
        {
            get { return address; }
            set
            {

                // An address that CompareTo reports as equal is ignored. Only AddressFormatted is
                // notified, since it is the property that depends on the address.
                if ((null == address && null == value) ||
                    (null != address && address.CompareTo(value) == 0))
                    return;

                address = value;

                OnPropertyChanged("AddressFormatted");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a Venue.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is venue; otherwise, <c>false</c>.
        /// </value>
        public bool IsVenue
        {
            get
            {
                return (null != this.VenueData && !string.IsNullOrEmpty(this.VenueData.BuildingId));
            }
        }

        /// <summary>
        /// Gets or sets the Venue Data
        /// </summary>
        /// <value>
        /// The venue data.
        /// </value>
        public VenueData VenueData { get; set; }

        /// <summary>
        ///     Gets or sets the formatted address.
        /// </summary>
        /// <value>
        ///     The formatted address.
        /// </value>
        public string AddressFormatted
        {
            get
            {
                // Precedence is the cached search format, then the address, then the vicinity text
                // with <br> tags turned into line breaks, else empty. Example: the vicinity "1
                // Main St<br/>Springfield" reads back as two lines.
                if (!string.IsNullOrEmpty(CachedSearchAddressFormat))
                {
                    return this.CachedSearchAddressFormat;
                }

                if (null != address)
                {
                    return address.AddressFormatted;       
                }

                if (null == this.vicinity)
                {
                    return string.Empty;
                }

                return CleanHtmlRegex.Replace(this.vicinity, Environment.NewLine);
            }
            set
            {
                // The setter writes only the vicinity. While a cached format or an address is
                // present, the value read back differs from the one set.
                if ((string.IsNullOrEmpty(vicinity) && string.IsNullOrEmpty(value))
                    || (vicinity != null && vicinity == value))
                    return;

                vicinity = value;
                OnPropertyChanged("AddressFormatted");
            }
        }

        /// <summary>
        ///     Gets or sets the distance.
        /// </summary>
        /// <value>
        ///     The distance.
        /// </value>
        public int Distance
        {
            get { return distance; }
            set
            {
                if (distance == value)
                    return;

                distance = value;
                OnPropertyChanged("Distance");
            }
        }

        /// <summary>
        ///     Gets or sets the rating.
        /// </summary>
        /// <value>
        ///     The rating.
        /// </value>
        public Ratings Ratings { get; set; }

        /// <summary>
        ///     Gets or sets the categories.
        /// </summary>
        /// <value>
        ///     The categories.
        /// </value>
        public Category[] Categories
        {
            get { return categories; }
            set
            {
                categories = value;
                OnPropertyChanged("Categories");
            }
        }

        /// <summary>
        ///     Gets or sets the base URL for retrieving the related icon.
        /// </summary>
        /// <remarks>
        ///     The resulting URL to get the icon will be the content of this
        ///     property followed by number identifying the icon size. Currently
        ///     only "40" and "80" sizes are supported by discovery server.
        /// </remarks>
        /// <value>
        ///     The icon base URL.
        /// </value>
        public string IconBaseUrl { get; set; }

        /// <summary>
        ///     Gets a value indicating whether this instance is prime place.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is prime place; otherwise, <c>false</c>.
        /// </value>
        public bool IsPrimePlace
        {
            get
            {
                // If IconBaseUrl is empty
                // possibly this is an error result 
                // better to not show it
                return !string.IsNullOrEmpty(IconBaseUrl)
                    && IconBaseUrl.EndsWith("_02.icon");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is a distant place
        ///     that is, if the position of this place is in a different
        ///     region (country) and routing is not possible to this place.
        /// </summary>
        /// <value>
        ///     <c>true</c> if distant; otherwise, <c>false</c>.
        /// </value>
        public bool Distant { get; set; }

        /// <summary>
        ///     Gets or sets additional details of the location of a place.
        /// </summary>
        /// <value>
        ///     The having.
        /// </value>
        public string[] Having { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this result is generated
        ///     by a paid search.
        /// </summary>
        /// <value>
        ///     <c>true</c> if sponsored; otherwise, <c>false</c>.
        /// </value>
        public bool Sponsored { get; set; }

        /// <summary>
        ///     Gets or sets the request query.
        /// </summary>
        /// <value>
        ///     The request query.
        /// </value>
        public string RequestQuery { get; set; }

        /// <summary>
        ///     Gets or sets the rank of this result with respect of the other
        ///     results returned by a search operation.
        /// </summary>
        /// <value>
        ///     The rank.
        /// </value>
        public int Rank { get; set; }

        /// <summary>
        ///     The formated address that was cached from the search result response. <c>null</c> by default. 
        /// </summary>
        public string CachedSearchAddressFormat { get; set; }

        /// <summary>
        /// Indicates if this data was retireved from the cache
        /// </summary>
        public bool IsOffline { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is invalid.
        /// A SearchResult instance is considered as being invalid if it doesn't contain any of the
        /// following properties:
        ///  - Id
        ///  - SerializedRequest
        ///  - Location 
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is invalid; otherwise, <c>false</c>.
        /// </value>
        public bool IsInvalid
        {
            get
            {
                bool hasId = !string.IsNullOrEmpty(Id);
                bool hasSerializedRequest = !string.IsNullOrEmpty(SerializedRequest);
                bool hasLocation = 
                    Location != null && !Location.IsUnknown;

                // The result is invalid only when Id, SerializedRequest and location are all
                // missing. Any one of them is enough.
                return !hasId && !hasSerializedRequest && !hasLocation;
            }
        }

        /// <summary>
        /// Gets the icon to be used for this search result
        /// </summary>
        /// <returns></returns>
        public virtual async Task<BitmapImage> GetMapIcon(bool handleFavoriteState = true)
        {
            return await PlacesIconHelper.GetMapIcon(this, new NoTransform(), handleFavoriteState);
        }

        /// <summary>
        /// Gets the favorites icon.
        /// </summary>
        /// <returns>A task containing the favorites icon</returns>
        public virtual async Task<BitmapImage> GetFavoriteIcon()
        {
            return await PlacesIconHelper.GetFavoriteIcon(this, new NoTransform());
        }        

        /// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
        /// <returns>true if the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise, false.</returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(SearchResult other)
        {
            // Checks run from strongest to weakest. Matching Ids decide alone when both sides have
            // one, then FavoriteId when both are favourites, then title with location and
            // categories.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(this.Id) && !string.IsNullOrEmpty(other.Id))
            {
                return this.Id == other.Id;
            }

            if (this.IsFavorite && other.IsFavorite)
            {
                // If the other search result is a favorite, we need to compare FavoriteId
                return this.FavoriteId == other.FavoriteId;
            }

            bool equalsTitle = !string.IsNullOrEmpty(this.Title) && this.Title.Equals(other.Title);
            // GeoCoordinate's == compares values, so equal coordinates held in separate objects
            // match here.
            if (equalsTitle && this.Location == other.Location)
            {
                return CategoriesEquals(this.Categories, other.Categories);
            }

            if (this.Location == null || other.Location == null || this.Location.IsUnknown || other.Location.IsUnknown)
            {
                return false;
            }

            // GetDistanceTo returns metres, so the two points must lie within 0.00045 m.
            // Categories are not compared on this path.
            return equalsTitle && this.Location.GetDistanceTo(other.Location) < 0.00045;
        }
        
        /// <summary>Serves as a hash function for a particular type.</summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"></see>.</returns>
        public override int GetHashCode()
        {
            // A result with an Id hashes by the Id alone, matching the Id rule in Equals.
            if (!string.IsNullOrEmpty(this.Id))
            {
                return this.Id.GetHashCode();
            }

            int titleHashCode = string.IsNullOrEmpty(this.Title) ? 0 : this.Title.GetHashCode();
            // Coordinates are rounded to 6 decimals, about 0.1 m of latitude, so tiny
            // floating-point differences don't change the hash.
            int locationHash = this.Location == null ? 0 : Math.Round(this.Location.Latitude, 6).GetHashCode();
            int longitudeHash = this.Location == null ? 0 : Math.Round(this.Location.Longitude, 6).GetHashCode();

            // OR-combining ignores the order of categories, as CategoriesEquals does.
            int categoriesHash = this.Categories != null ? this.Categories.Aggregate(0, (current, category) => current | category.GetHashCode()) : 0;

            // * binds tighter than ^, so only the latitude hash is scaled. Without the 17, equal
            // latitude and longitude hashes would cancel to 0.
            return locationHash * 17 ^ longitudeHash ^ titleHashCode ^ categoriesHash;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public SearchResult Clone()
        {
            // This is always a plain SearchResult, even when called on a Place or AdPlace, so
            // subclass data is not carried over.
            SearchResult newObject = new SearchResult();
            this.Copy(newObject);
            return newObject;
        }

        /// <summary>
        /// Copy the current SearchResult to target 
        /// </summary>
        /// <param name="target"></param>
        public void Copy(SearchResult target)
        {
            // Only properties with both a getter and a setter are copied, inherited ones included.
            // They are copied by reference, so arrays, Address and Location end up shared with the
            // source. The target's setters run, so its listeners get notifications.
            var sourceProperties = typeof(SearchResult).GetProperties();
            foreach (var sourceProperty in sourceProperties)
            {
                if (sourceProperty.CanRead && sourceProperty.CanWrite)
                {
                    // AddressFormatted is copied through its getter and setter, so the target's
                    // vicinity receives the source's fully formatted address.
                    sourceProperty.SetValue(target, sourceProperty.GetValue(this, null), null);
                }
            }
        }

        /// <summary>
        /// Enforces the Distance Property OnPropertyChanged to refresh the distance in the UI.
        /// </summary>
        public void UpdateDistanceProperty()
        {
            // The Distance setter skips unchanged values. This raises the notification regardless.
            OnPropertyChanged("Distance");
        }       

        /// <summary>
        ///     Called when a property changes its value.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the handler from changing between the null check and the call.
            var handler = PropertyChanged;

            if (handler != null)
            {
                // Handlers run later on the UI thread, not inside the setter, and may see values
                // set after this call. A handler captured here still runs even if it unsubscribes
                // before dispatch.
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(this, new PropertyChangedEventArgs(propertyName)));
            }
        }

        private static bool CategoriesEquals(ICollection<Category> first, ICollection<Category> second)
        {
            // The same reference, including both null, counts as equal.
            if (object.ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            if (first.Count != second.Count)
            {
                return false;
            }

            // Order is ignored, and Except works as a set using Category's own equality. So [A, A]
            // and [A, B] compare equal: the counts match and nothing in the first is missing from
            // the second.
            return !first.Except(second).Any();            
        }
    }
}
