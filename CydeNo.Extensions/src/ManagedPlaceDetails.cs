using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Managed wrapper class for PlaceDetails.
    /// Not intended for public use.
    /// </summary>
    public class ManagedPlaceDetails
    {
        /// <summary>
        /// Every list property below builds new wrapper objects on each read, so callers should
        /// cache results rather than reading them in a loop.
        /// </summary>
        private readonly Nokia.CALTATO.PlaceDetails placeDetails;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceDetails"/> class.
        /// </summary>
        public ManagedPlaceDetails()
        {
            this.placeDetails = new Nokia.CALTATO.PlaceDetails();
        }

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedPlaceDetails"/> class by wrapping an <see cref="Nokia.NMAA.PlaceDetails"/> instance.
        /// </summary>
        /// <param name="placeDetails"><see cref="Nokia.NMAA.PlaceDetails"/> instance.</param>
        internal ManagedPlaceDetails(Nokia.CALTATO.PlaceDetails placeDetails)
        {
            this.placeDetails = placeDetails;
        }

        /// <summary>
        /// Gets a dictionary of alternative names associated with the place.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<string>> AlternativeNames
        {
            get { return this.placeDetails.AlternativeNames; }
        }

        /// <summary>
        /// Gets the place's list of attributes.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ManagedPlaceAttribute> Attributes
        {
            // ToList materialises the wrappers at once, unlike the deferred queries used
            // elsewhere; a null native list throws here.
            get { return this.placeDetails.Attributes.Select(x => new ManagedPlaceAttribute(x)).ToList(); }
        }

        /// <summary>
        /// Gets the html-encoded attribution for the translated description. May be null.
        /// </summary>
        public string Attribution
        {
            get { return this.placeDetails.Attribution; }
        }

        /// <summary>
        /// Gets the list of categories that the place belongs to.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ManagedCategory> Categories
        {
            get { return this.placeDetails.Categories.Select(x => new ManagedCategory(x)).ToList(); }
        }
        /// <summary>
        /// Gets the list of contact details for the place, such as a telephone/fax number or email address.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ManagedContactDetail> ContactDetails
        {
            get { return this.placeDetails.ContactDetails.Select(x => new ManagedContactDetail(x)).ToList(); }
        }

        /// <summary>
        /// Gets the object representing a collection of place editorials.  
        /// You can use the IEditorials members to retrieve additional editorials that are associated with the place.
        /// </summary>
        public ManagedMediaCollectionPage Editorials
        {
            // A new wrapper is returned on every read, so two reads are never reference-equal.
            get { return new ManagedMediaCollectionPage(this.placeDetails.Editorials); }
        }

        /// <summary>
        /// Gets information about the place's icon.
        /// </summary>
        public ManagedIconInfo IconInfo
        {
            get
            {
                // The native icon info can be null; returning null here keeps callers from getting
                // a wrapper around nothing.
                if (this.placeDetails.IconInfo != null)
                {
                    return new ManagedIconInfo(this.placeDetails.IconInfo);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets an ID that uniquely identifies the place within the HERE Places service.
        /// </summary>
        public string Id
        {
            get { return this.placeDetails.Id; }
        }

        /// <summary>
        /// Gets the object representing a collection of place images.  
        /// You can use the IMediaCollectionPage members to retrieve additional images that are associated with the place.
        /// </summary>
        public ManagedMediaCollectionPage Images
        {
            get { return new ManagedMediaCollectionPage(this.placeDetails.Images); }
        }

        /// <summary>
        /// Gets details of the location of the place.
        /// </summary>
        public ManagedPlaceLocation Location
        {
            // Unlike IconInfo, no null check is made; a null native location is wrapped as is.
            get { return new ManagedPlaceLocation(this.placeDetails.Location); }
        }

        /// <summary>
        /// Gets the place name. The place name might be in a language that is not requested.
        /// </summary>
        public string Name
        {
            get { return this.placeDetails.Name; }
        }


        /// <summary>
        /// Gets the rating data for the place.
        /// </summary>
        public ManagedRatings Ratings
        {
            get { return new ManagedRatings(this.placeDetails.Ratings); }
        }

        /// <summary>
        /// Gets the a map of related places for the place.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<string, ManagedLinkObject> Related
        {
            // Each related link is converted by runtime type, so a dictionary value may be a
            // ManagedDiscoveryFilterCriteriaResult. Keys are copied unchanged, and a new
            // dictionary is built on every read.
            get { return this.placeDetails.Related.ToDictionary(k => k.Key, v => ConvertResultType(v.Value)); }
        }


        /// <summary>
        /// Gets the object representing a collection of place reviews.  
        /// You can use the IMediaCollectionPage members to retrieve additional reviews that are associated with the place.
        /// </summary>
        public ManagedMediaCollectionPage Reviews
        {
            get { return new ManagedMediaCollectionPage(this.placeDetails.Reviews); }
        }

        /// <summary>
        /// Gets the contributor of the information about the place in the HERE Places data.
        /// </summary>
        public ManagedLinkObject Supplier
        {
            get { return new ManagedLinkObject(this.placeDetails.Supplier); }
        }

        /// <summary>
        /// Gets a URI that refers to a page (possibly on an external website) that contains a place view related to the place.
        /// </summary>
        public string ViewUri
        {
            get { return this.placeDetails.ViewUri; }
        }

        internal Nokia.CALTATO.PlaceDetails PlaceDetails
        {
            get { return this.placeDetails; }
        }

        /// <summary>
        /// The more specific wrapper is chosen first so callers can cast the result to
        /// ManagedDiscoveryFilterCriteriaResult; any other link, including null, falls through to a
        /// plain ManagedLinkObject.
        /// </summary>
        protected ManagedLinkObject ConvertResultType(Nokia.CALTATO.ILinkObject link)
        {
            if (link is Nokia.CALTATO.IDiscoveryFilterCriteriaResult)
            {
                return new ManagedDiscoveryFilterCriteriaResult((Nokia.CALTATO.IDiscoveryFilterCriteriaResult)link);
            }
            else
            {
                return new ManagedLinkObject(link);
            }
        }
    }
}
