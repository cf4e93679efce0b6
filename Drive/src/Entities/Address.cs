namespace Drive.Entities
{
    /// <summary>
    /// Postal address of a destination; every field may be null or empty.
    /// </summary>
    public class Address
    {
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string StateCode { get; set; }
        public string County { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string Township { get; set; }
        public string PostCode { get; set; }
        public string StreetName { get; set; }
        public string HouseNumber { get; set; }
    }
}
