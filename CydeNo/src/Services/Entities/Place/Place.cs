using System.Collections.Generic;
using System.Device.Location;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    ///     Contains detailed information related to a place.
    /// </summary>
    public class Place : SearchResult
    {
        private string[] phone;
        private string[] email;
        private string[] website;

        public Place()
        {
        }

        /// <summary>
        /// A place known only by its title and position.
        /// </summary>
        public Place(string title, GeoCoordinate location)
        {
            Title = title;
            Location = location;
        }

        /// <summary>
        /// Gets or sets the alternative names.
        /// The value for the key is the request for the alternative language plus a slash:
        /// i.e.: EN/
        /// </summary>
        /// <value>
        /// The alternative names.
        /// </value>
        public Dictionary<string, string> AlternativeNames { get; set; }

        /// <summary>
        ///     Gets or sets the phone numbers.
        /// </summary>
        /// <value>
        ///     The phone numbers.
        /// </value>
        public string[] Phone
        {
            get { return phone; }
            set
            {
                phone = value;
                OnPropertyChanged("Phone");
            }
        }

        /// <summary>
        ///     Gets or sets the fax numbers.
        /// </summary>
        /// <value>
        ///     The fax numbers.
        /// </value>
        public string[] Fax { get; set; }

        /// <summary>
        ///     Gets or sets a collection of web site URLs.
        /// </summary>
        /// <value>
        ///     The web site.
        /// </value>
        public string[] Website
        {
            get { return website; }
            set
            {
                website = value;
                OnPropertyChanged("Website");
            }
        }

        /// <summary>
        ///     Gets or sets the email addresses.
        /// </summary>
        /// <value>
        ///     The email.
        /// </value>
        public string[] Email
        {
            get { return email; }
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this result has been
        ///     verified by the owner.
        /// </summary>
        /// <remarks>
        ///     When this value is true the content comes from an
        ///     authorized provider.
        /// </remarks>
        /// <value>
        ///     <c>true</c> if [verified by owner]; otherwise, <c>false</c>.
        /// </value>
        public bool VerifiedByOwner { get; set; }

        /// <summary>
        ///     Gets or sets the content provider URL
        /// </summary>
        /// <value>
        ///     The attribution.
        /// </value>
        public string Attribution { get; set; }

        /// <summary>
        ///     Gets or sets the content supplier Link
        /// </summary>
        /// <value>
        ///     The supplier.
        /// </value>
        public SupplierLink Supplier { get; set; }

        /// <summary>
        ///     Gets or sets the share link for this place.
        /// </summary>
        /// <value>
        ///     The share link.
        /// </value>
        public string ShareLink { get; set; }

        /// <summary>
        ///     Gets or sets the description provided by the owner.
        /// </summary>
        /// <value>
        ///     The description.
        /// </value>
        public ExtendedContentItem OwnerDescription { get; set; }

        /// <summary>
        ///     Gets or sets the payment markup.
        /// </summary>
        /// <value>
        ///     The payments.
        /// </value>
        public ExtendedContentItem Payment { get; set; }

        /// <summary>
        ///     Gets or sets the opening hours markup.
        /// </summary>
        /// <value>
        ///     The opening hours.
        /// </value>
        public ExtendedContentTimeItem OpeningHours { get; set; }

        /// <summary>
        ///     Gets or sets the annual closings markup.
        /// </summary>
        /// <value>
        ///     The annual closings.
        /// </value>
        public ExtendedContentTimeItem AnnualClosings { get; set; }

        /// <summary>
        ///     Gets or sets the nearest landmarks markup.
        /// </summary>
        /// <value>
        ///     The nearest landmarks.
        /// </value>
        public ExtendedContentItem NearestLandmark { get; set; }

        /// <summary>
        ///     Gets or sets the languages spoken markup.
        /// </summary>
        /// <value>
        ///     The languages spoken.
        /// </value>
        public ExtendedContentItem LanguagesSpoken { get; set; }

        /// <summary>
        ///     Gets or sets the available parking markup.
        /// </summary>
        /// <value>
        ///     The available parking.
        /// </value>
        public ExtendedContentItem AvailableParking { get; set; }

        /// <summary>
        ///     Gets or sets the smoking markup.
        /// </summary>
        /// <value>
        ///     The smoking.
        /// </value>
        public ExtendedContentItem Smoking { get; set; }

        /// <summary>
        ///     Gets or sets the disabled access markup.
        /// </summary>
        /// <value>
        ///     The disabled access.
        /// </value>
        public ExtendedContentItem DisabledAccess { get; set; }
        
        /// <summary>
        /// Gets or sets the images.
        /// </summary>
        /// <value>
        ///     The images.
        /// </value>
        public PaginableCollection<ImageContent> Images { get; set; }

        /// <summary>
        /// Gets or sets the editorials.
        /// </summary>
        /// <value>
        /// The editorials.
        /// </value>
        public PaginableCollection<EditorialContent> Editorials { get; set; }

        /// <summary>
        /// Gets or sets the reviews.
        /// </summary>
        /// <value>
        /// The reviews.
        /// </value>
        public PaginableCollection<ReviewContent> Reviews { get; set; }

        /// <summary>
        /// Gets or sets the things to do related to the place.
        /// </summary>
        /// <value>
        /// The things to do.
        /// </value>
        public string Recommended { get; set; }

        /// <summary>
        /// Gets or sets the serialized recommended request.
        /// </summary>
        /// <value>
        /// The serialized recommended request.
        /// </value>
        public string SerializedRecommendedRequest { get; set; }

        /// <summary>
        ///     Copies info from the search result.
        /// </summary>
        /// <param name="sr">Base place/search result which is being copied</param> 
        public Place CopySearchResultInfo(SearchResult sr)
        {
            if (sr != null)
            {               
                // Properties come from sr's runtime type, so when sr is a Place or AdPlace its own
                // properties are copied as well. Any with no match on this instance are skipped. A
                // null sr leaves this instance unchanged.
                var searchResultProperties = sr.GetType().GetProperties();
                var placeProperties = this.GetType().GetProperties();

                foreach (var srcProp in searchResultProperties)
                {
                    if (srcProp.CanRead && srcProp.CanWrite)
                    {
                        // Matching uses accessor names such as get_Title and set_Title rather than
                        // PropertyInfo identity. The same property reflected through different
                        // types gives different PropertyInfo objects.
                        var place = System.Linq.Enumerable.FirstOrDefault(placeProperties, property => property.CanRead
                            && property.CanWrite
                            && property.GetMethod.Name == srcProp.GetMethod.Name
                            && property.SetMethod.Name == srcProp.SetMethod.Name);
                        if (null != place && place.CanWrite)
                        {
                            // Values are copied by reference and go through this instance's
                            // setters, which raise their notifications. As in Copy,
                            // AddressFormatted lands in the vicinity as already formatted text.
                            place.SetValue(this, srcProp.GetValue(sr, null), null);
                        }
                    }
                }
            }

            // Returns this so the call can be chained after construction.
            return this;
        }

        public bool IsValid()
        {
            // A valid place needs an address and either a location or bounding coordinates.
            // BoundingCoordinates is only non-null once a four-value array has been accepted.
            return (Location != null || BoundingCoordinates != null)
                && null != Address;
        }
    }
}
