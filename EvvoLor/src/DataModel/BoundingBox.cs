/*
 * Map area given by two corner points, with each property raising change notifications around its
 * assignment and serialized only when set.
 */
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// UpperLeft and LowerRight are points on a map that identify an area covered by a map image data.
    /// </summary>
    [DataContract]
    public class BoundingBox : MelsanorSubObject
    {
        private GeoCoordinate _topLeft;
        private GeoCoordinate _bottomRight;

        [DataMember(EmitDefaultValue = false)]
        public GeoCoordinate topLeft
        {
            get
            {
                return _topLeft;
            }
            set
            {
                // GeoCoordinate defines no equality operator, so this compares references:
                // assigning a different instance with the same coordinates still raises both
                // notifications.
                if (_topLeft != value)
                {
                    // Changing fires before the field is replaced and Changed fires after, so
                    // listeners can read the old value and then the new one.
                    NotifyPropertyChanging("topLeft");
                    _topLeft = value;
                    NotifyPropertyChanged("topLeft");
                }
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public GeoCoordinate bottomRight
        {
            get
            {
                return _bottomRight;
            }
            set
            {
                if (_bottomRight != value)
                {
                    NotifyPropertyChanging("bottomRight");
                    _bottomRight = value;
                    NotifyPropertyChanged("bottomRight");
                }
            }
        }
    }
}
