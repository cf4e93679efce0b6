namespace CydeNo.OneWorld
{
    using System.Device.Location;

    /// <summary>
    /// A revserse geocoding entity specific to the RevGeo BL.
    /// Normally (for time being) used when mapping Latituide, Longitude into entites as ESN, etc.
    /// </summary>
    public class RevGeoEntity
    {
        /// <summary>
        /// Only code in this assembly can create it. The values are stored as given, may be null,
        /// and cannot change after construction.
        /// </summary>
        internal RevGeoEntity(GeoCoordinate location, string name, Address address, string categoryId, string categoryTitle)
        {
            this.Location = location;
            this.Name = name;
            this.Address = address;
            this.CategoryId = categoryId;
            this.CategoryTitle = categoryTitle;
        }

        /// <summary>
        /// The geo location of the revserse geocoding point.
        ///</summary>
        public GeoCoordinate Location { get; private set; }

        ///<summary>
        /// If existing, contains the Name of the revserse geocoding point (for supported cases).
        ///</summary>
        public string Name { get; private set; }

        ///<summary>
        /// Contains the Address of the revserse geocoding point (value may be empty in some cases).
        ///</summary>
        public Address Address { get; private set; }

        ///<summary>
        /// Conatins a revserse geocoding qualifier.
        ///</summary>
        public string CategoryId { get; private set; }

        ///<summary>
        /// Conatins a revserse geocoding qualifier title (e.g. for businnes, Starbucks, etc).
        ///</summary>
        public string CategoryTitle { get; private set; }
    }
}
