using CydeNo.Extensions;
using System.Runtime.Serialization;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Represents link to a content item as part of a list result.
    /// </summary>
    [DataContract(Name = "Link")]
    public class Link
    {
        /// <summary>
        /// The href as a string.
        /// </summary>
        [DataMember(Name = "href")]
        public string Href
        {
            get;
            set;
        }

        /// <summary>
        /// The content type of the item as defined by the MIME specification.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Textual representation of the item as a title.
        /// </summary>
        [DataMember(Name = "title")]
        public virtual string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the ID of the list item.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// The URI of the icon associated to the given link.
        /// </summary>
        [DataMember(Name = "icon")]
        public string IconUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Cached icon. It is filled either by the setter or by restoring it from SerializedIcon.
        /// </summary>
        ManagedIconInfo icon;
        /// <summary>
        /// An icon associated to the given link.
        /// </summary>
        [IgnoreDataMember]
        public ManagedIconInfo Icon
        {
            get
            {
                // Restores only once: after that the cached value is returned. If SerializedIcon
                // is empty or the Places API is not available yet, the getter returns null and
                // tries again on the next call.
                if (icon == null && !string.IsNullOrEmpty(SerializedIcon) && PlaceService.Current.PlacesApi != null)
                {
                    icon = PlaceService.Current.PlacesApi.Icons.RestoreIconInfo(SerializedIcon);
                }
                return icon;
            }
            set { icon = value; }
        }

        /// <summary>
        /// A "managed" icon associated to the given link. Unlike Icon, calling this property
        /// getter will never cause the icon to be loaded automatically
        /// </summary>
        [IgnoreDataMember]
        public ManagedIconInfo ManagedIcon
        {
            // Returns only the cached icon, so it stays null until Icon has been read or assigned.
            get { return icon; }
        }

        /// <summary>
        /// serialized http request for next page part, if available
        /// </summary>
        [DataMember(Name = "serializedRequest")]
        public string SerializedRequest
        {
            get;
            set;
        }

        /// <summary>
        /// serialized ManagedIconInfo, if available
        /// </summary>
        [DataMember(Name = "serializedIcon")]
        public string SerializedIcon
        {
            get;
            set;
        }

    }
}
