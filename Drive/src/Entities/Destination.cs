using System.Device.Location;
using System.Globalization;
using Drive.Utils;

namespace Drive.Entities
{
    /// <summary>
    /// A place the user can navigate to: a search result, a recent, a favourite or a picked point.
    /// </summary>
    public class Destination
    {
        /// <summary>
        /// Values of <see cref="Type"/> that the code tests for.
        /// </summary>
        public static class DestinationType
        {
            public const string MyCar = "MyCar";
        }

        public string Title { get; set; }

        /// <summary>
        /// A name the user gave; wins over <see cref="Title"/> when set.
        /// </summary>
        public string CustomTitle { get; set; }

        /// <summary>
        /// "Street", "City", "Country", "Unknown", "MyCar" or the place type of a search result.
        /// </summary>
        public string Type { get; set; }

        public int CategoryId { get; set; }
        public GeoCoordinate Position { get; set; }
        public Address Address { get; set; }
        public string PlaceId { get; set; }

        /// <summary>
        /// Local id in the favourites store; zero or less when not a favourite.
        /// </summary>
        public int FavoriteId { get; set; }

        /// <summary>
        /// Id of the favourite on the sync server.
        /// </summary>
        public string RemoteId { get; set; }

        /// <summary>
        /// The custom title, else the title, else the street and house number, else the city and
        /// country.
        /// </summary>
        public string AddressTitle
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(CustomTitle))
                    return CustomTitle;
                if (!string.IsNullOrWhiteSpace(Title))
                    return Title;
                if (Address == null)
                    return string.Empty;
                string street = Address.GetStreetAndHouseNumber();
                return !string.IsNullOrWhiteSpace(street) ? street : StringHelper.CleanConcatenate(", ", Address.City, Address.Country);
            }
        }

        /// <summary>
        /// The address lines that <see cref="AddressTitle"/> does not already show.
        /// </summary>
        public string AddressSubTitle
        {
            get
            {
                if (Address == null)
                    return string.Empty;
                string street = Address.GetStreetAndHouseNumber();
                string city = StringHelper.CleanConcatenate(" ", Address.PostCode, Address.City);
                return AddressTitle == street
                    ? StringHelper.CleanConcatenate(", ", city, Address.Country)
                    : StringHelper.CleanConcatenate(", ", street, city);
            }
        }

        /// <summary>
        /// Title and address on one line.
        /// </summary>
        public string FullAddressTitle
        {
            get { return StringHelper.CleanConcatenate(", ", AddressTitle, AddressSubTitle); }
        }

        /// <summary>
        /// Map zoom that shows the destination at its own scale.
        /// </summary>
        public double ZoomLevel
        {
            get
            {
                switch (Type)
                {
                    case "Country": return ZoomHelper.Country;
                    case "State": return ZoomHelper.State;
                    case "City": return ZoomHelper.City;
                    default: return ZoomHelper.Street;
                }
            }
        }

        /// <summary>
        /// Same place: same title and same position.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Destination;
            return other != null && AddressTitle == other.AddressTitle && Equals(Position, other.Position);
        }

        public override int GetHashCode()
        {
            return GetCustomHashCode();
        }

        /// <summary>
        /// A hash of title and position that is the same in every run (string.GetHashCode is not),
        /// so it can travel in a URI.
        /// </summary>
        public int GetCustomHashCode()
        {
            string key = AddressTitle;
            if (Position != null)
                key += "|" + Position.Latitude.ToString("R", CultureInfo.InvariantCulture) + "," + Position.Longitude.ToString("R", CultureInfo.InvariantCulture);
            unchecked
            {
                int hash = 17;
                foreach (char c in key)
                    hash = hash * 31 + c;
                return hash;
            }
        }
    }
}
