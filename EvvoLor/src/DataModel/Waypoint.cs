/*
 * Describes one route waypoint by a text label, a mapped position and an original position. It is
 * serialized with null members omitted and is the item type of FavoriteRoute's waypoint list.
 */
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [DataContract]
    public class Waypoint : ScbeSubObject
    {
        private string _text;
        [DataMember(EmitDefaultValue = false)]
        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                // A changed label raises changing, stores the text, then raises changed; writing
                // the same label again is silent.
                if (_text != value)
                {
                    NotifyPropertyChanging("text");
                    _text = value;
                    NotifyPropertyChanged("text");
                }
            }
        }

        /// <summary>
        /// The two positions are stored independently, and setting one does not touch the other.
        /// </summary>
        private GeoCoordinate _mappedPosition;
        [DataMember(EmitDefaultValue = false)]
        public GeoCoordinate mappedPosition
        {
            get
            {
                return _mappedPosition;
            }
            set
            {
                // Only a value that != reports as different triggers the changing and changed
                // notifications around the write.
                if (_mappedPosition != value)
                {
                    NotifyPropertyChanging("mappedPosition");
                    _mappedPosition = value;
                    NotifyPropertyChanged("mappedPosition");
                }
            }
        }

        private GeoCoordinate _originalPosition;
        [DataMember(EmitDefaultValue = false)]
        public GeoCoordinate originalPosition
        {
            get
            {
                return _originalPosition;
            }
            set
            {
                if (_originalPosition != value)
                {
                    NotifyPropertyChanging("originalPosition");
                    _originalPosition = value;
                    NotifyPropertyChanged("originalPosition");
                }
            }
        }
    }
}
