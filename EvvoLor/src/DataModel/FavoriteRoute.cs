/*
 * Models a saved route with a name, description, travel mode, bounding box and list of waypoints,
 * tagged for soft delete and collection membership. Every member carries DataMember with
 * EmitDefaultValue false, so null fields and a false deleted flag are left out of the serialized
 * form. Setters notify before and after a write only when the new value differs, and deleted
 * delegates to the base flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [DataContract]
    [ScbeType("favoriteRoute")]
    [ScbeCollectionMember(true)]
    [ScbeSoftDelete(true)]

    public class FavoriteRoute : ScbeObject
    {
        /// <summary>
        /// Hides the base property only to add the data-contract attribute; the storage stays in
        /// the base class.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public new bool deleted
        {
            get
            {
                return base.deleted;
            }
            set
            {
                base.deleted = value;
            }
        }

        private string _name;
        [DataMember(EmitDefaultValue = false)]
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    NotifyPropertyChanging("name");
                    _name = value;
                    NotifyPropertyChanged("name");
                }
            }
        }

        private string _description;
        [DataMember(EmitDefaultValue = false)]
        public string description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    NotifyPropertyChanging("description");
                    _description = value;
                    NotifyPropertyChanged("description");
                }
            }
        }

        /// <summary>
        /// Only replacing the Mode object notifies here; editing its fields goes through Mode's own
        /// setters.
        /// </summary>
        private Mode _mode;
        [DataMember(EmitDefaultValue = false)]
        public Mode mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode != value)
                {
                    NotifyPropertyChanging("mode");
                    _mode = value;
                    NotifyPropertyChanged("mode");
                }
            }
        }

        /// <summary>
        /// Nothing here derives the box from the waypoints; the two are set independently.
        /// </summary>
        private BoundingBox _boundingBox;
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
        /// The list is compared by reference, so adding, removing or reordering waypoints in place
        /// sends no notification; assign a new list to raise one. A null list is omitted when
        /// serialized.
        /// </summary>
        private List<Waypoint> _waypoints;
        [DataMember(EmitDefaultValue = false)]
        public List<Waypoint> waypoints
        {
            get
            {
                return _waypoints;
            }
            set
            {
                if (_waypoints != value)
                {
                    NotifyPropertyChanging("waypoints");
                    _waypoints = value;
                    NotifyPropertyChanged("waypoints");
                }
            }
        }
    }
}
