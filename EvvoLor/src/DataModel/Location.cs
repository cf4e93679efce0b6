using System;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// Part of the MelsanorServer - Location Structure.
    /// Represents a location based on an address, on geographic coordinates or both.
    /// </summary>
    [DataContract]
    public class Location : MelsanorSubObject
    {
        /// <summary>
        /// Every part is optional and omitted from JSON when null, so a Location may carry only an
        /// address, only a position, or both.
        /// </summary>
        private string _locationId;
        /// <summary>
        /// text is stored apart from address and position; setting one never updates the others,
        /// and this class applies no 60-character limit.
        /// </summary>
        private string _text;
        /// <summary>
        /// position, boundingBox and address are held by reference, so edits made inside them
        /// notify on the child object, not on this Location.
        /// </summary>
        private GeoCoordinate _position;
        private BoundingBox _boundingBox;
        private Address _address;

        /// <summary>
        /// Serializable for the MelsanorServer. The location identifier - a string of a type RepresentationName, defining the source of creating or updating the location, type and unique identifier within that type. This identifier is immutable for this source and type, e.g., '$.RU.City.84642', where: $ - prefix of geographic coordinate, RU - a key of source, City - type name, 84642 - classification code, for example, a GUID in another case.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string locationId
        {
            get
            {
                return _locationId;
            }
            set
            {
                // locationId is stored as given; its prefix, source and type segments are not
                // parsed or checked here.
                if (_locationId != value)
                {
                    NotifyPropertyChanging("locationId");
                    _locationId = value;
                    NotifyPropertyChanged("locationId");
                }
            }
        }

        /// <summary>
        /// Serializable for the MelsanorServer. A display name of the location object. The text is read-only: any modification of the text does not affect other properties. Note,: if the object Location is provided with the query response, the text is cut to 60 characters.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                if (_text != value)
                {
                    NotifyPropertyChanging("text");
                    _text = value;
                    NotifyPropertyChanged("text");
                }
            }
        }


        /// <summary>
        /// Serializable for the MelsanorServer. Contains the position (lat and long values), altitude, and also depth for submerged locations.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public GeoCoordinate position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position != value)
                {
                    NotifyPropertyChanging("position");
                    _position = value;
                    NotifyPropertyChanged("position");
                }
            }
        }

        /// <summary>
        /// Serializable for the MelsanorServer. Top left and bottom right points. Describes an area of a map (image data). Query responses always contain only single boundingBox, so an area is always a rectangle, and left and right data, as well as top and bottom ones, coincide.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public BoundingBox boundingBox
        {
            get
            {
                return _boundingBox;
            }
            set
            {
                if (_boundingBox != value)
                {
                    NotifyPropertyChanging("boundingBox");
                    _boundingBox = value;
                    NotifyPropertyChanged("boundingBox");
                }
            }
        }

        /// <summary>
        /// Serializable for the MelsanorServer. Represents an address of an existing object. If an address of this object isn’t authored, this property is empty.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Address address
        {
            get
            {
                return _address;
            }
            set
            {
                if (_address != value)
                {
                    NotifyPropertyChanging("address");
                    _address = value;
                    NotifyPropertyChanged("address");
                }
            }
        }
    }
}
