/*
 * Serves as the abstract base for stored places, inherited by FavoritePlace and RecentPlace, with
 * name, text, icon, contact, location and category data. Each notifying setter compares the new
 * value with the field, raises a changing notification, stores the value, then raises a changed
 * notification, so repeated writes are silent. All members use DataMember with EmitDefaultValue
 * false, so nulls, zeros and false are dropped on serialization. status is the one plain
 * auto-property and raises no notifications.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// The class is abstract, so only subclasses are created; they add their own type tags, and
    /// RecentPlace also adds an accessedTime field.
    /// </summary>
    [DataContract]
    public abstract class Place : ScbeObject
    {
        /// <summary>
        /// Redeclared to attach DataMember while sharing storage with base.deleted, so a false flag
        /// is omitted and a true one is written.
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

        /// <summary>
        /// The place's state on the server; 1 marks a deleted place. Written only when set.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int status { get; set; }

        /// <summary>
        /// placesId is separate from the inherited ids and is stored as given; nothing here checks
        /// it.
        /// </summary>
        private string _placesId;
        [DataMember(EmitDefaultValue = false)]
        public string placesId
        {
            get
            {
                return _placesId;
            }
            set
            {
                if (_placesId != value)
                {
                    NotifyPropertyChanging("placesId");
                    _placesId = value;
                    NotifyPropertyChanged("placesId");
                }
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
        /// Attribution is free text, stored without checks.
        /// </summary>
        private string _attribution;
        [DataMember(EmitDefaultValue = false)]
        public string attribution
        {
            get
            {
                return _attribution;
            }
            set
            {
                if (_attribution != value)
                {
                    NotifyPropertyChanging("attribution");
                    _attribution = value;
                    NotifyPropertyChanged("attribution");
                }
            }
        }

        /// <summary>
        /// The list of strings is compared by reference, so editing the list in place does not
        /// notify.
        /// </summary>
        private List<string> _icon;
        [DataMember(EmitDefaultValue = false)]
        public List<string> icon
        {
            get
            {
                return _icon;
            }
            set
            {
                if (_icon != value)
                {
                    NotifyPropertyChanging("icon");
                    _icon = value;
                    NotifyPropertyChanged("icon");
                }
            }
        }

        /// <summary>
        /// The Contacts reference is serialized only when it is not null.
        /// </summary>
        private Contacts _contacts;
        [DataMember(EmitDefaultValue = false)]
        public Contacts contacts
        {
            get
            {
                return _contacts;
            }
            set
            {
                if (_contacts != value)
                {
                    NotifyPropertyChanging("contacts");
                    _contacts = value;
                    NotifyPropertyChanged("contacts");
                }
            }
        }

        /// <summary>
        /// Location is held by reference: replacing it with another instance notifies, but changes
        /// made inside the current instance do not raise anything here.
        /// </summary>
        private Location _location;
        [DataMember(EmitDefaultValue = false)]
        public Location location
        {
            get
            {
                return _location;
            }
            set
            {
                if (_location != value)
                {
                    NotifyPropertyChanging("location");
                    _location = value;
                    NotifyPropertyChanged("location");
                }
            }
        }

        /// <summary>
        /// An empty category list is still serialized, since only null is the default that gets
        /// omitted.
        /// </summary>
        private List<Category> _categories;
        [DataMember(EmitDefaultValue = false)]
        public List<Category> categories
        {
            get
            {
                return _categories;
            }
            set
            {
                if (_categories != value)
                {
                    NotifyPropertyChanging("categories");
                    _categories = value;
                    NotifyPropertyChanged("categories");
                }
            }
        }
    }
}
