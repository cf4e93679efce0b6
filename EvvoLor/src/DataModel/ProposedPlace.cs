/*
 * Describes a proposed place as a serializable data object with categories, contacts, description,
 * language, location, name, place ID and provider ID, plus a nested Disposition type holding a
 * reason and a state. Each property follows one pattern: the setter does nothing when the new
 * value equals the stored one, and otherwise calls NotifyPropertyChanging, writes the field, then
 * calls NotifyPropertyChanged with the property's name. Members left null are omitted from the
 * serialized form because each DataMember sets EmitDefaultValue to false. The type is marked
 * ScbeSoftDelete(true), while NotificationSubscriber passes false.
 */
using EvvoLor.Utility;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [DataContract]
	[ScbeType("proposedPlace")]
    [ScbeSoftDelete(true)]
	public class ProposedPlace : ScbeObject
	{
        private List<Category> _categories;
        private Contacts _contacts;
        private string _description;
        private string _language;
        private Location _location;
        private string _name;
        private string _placeId;
        private string _providerId;

        [DataMember(EmitDefaultValue=false)]
        public List<Category> categories
        {
            get { return _categories; }
            // List<T> does not overload ==, so this is a reference check: adding items to the
            // current list raises no notification, while assigning a different list with the same
            // items does.
            set { if (_categories != value) { NotifyPropertyChanging("categories"); _categories = value; NotifyPropertyChanged("categories"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public Contacts contacts
        {
            get { return _contacts; }
            set { if (_contacts != value) { NotifyPropertyChanging("contacts"); _contacts = value; NotifyPropertyChanged("contacts"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string description
        {
            get { return _description; }
            set { if (_description != value) { NotifyPropertyChanging("description"); _description = value; NotifyPropertyChanged("description"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string language
        {
            get { return _language; }
            set { if (_language != value) { NotifyPropertyChanging("language"); _language = value; NotifyPropertyChanged("language"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public Location location
        {
            get { return _location; }
            set { if (_location != value) { NotifyPropertyChanging("location"); _location = value; NotifyPropertyChanged("location"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string name
        {
            get { return _name; }
            set { if (_name != value) { NotifyPropertyChanging("name"); _name = value; NotifyPropertyChanged("name"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string placeId
        {
            get { return _placeId; }
            set { if (_placeId != value) { NotifyPropertyChanging("placeId"); _placeId = value; NotifyPropertyChanged("placeId"); } }
        }
        [DataMember(EmitDefaultValue=false)]
        public string providerId
        {
            get { return _providerId; }
            set { if (_providerId != value) { NotifyPropertyChanging("providerId"); _providerId = value; NotifyPropertyChanged("providerId"); } }
        }
        /// <summary>
        /// Disposition is nested in ProposedPlace but derives from MelsanorSubObject rather than
        /// ScbeObject, and no property of ProposedPlace holds one.
        /// </summary>
        [DataContract]
        public class Disposition : MelsanorSubObject
        {
            private string _reason;
            private string _state;
            [DataMember(EmitDefaultValue=false)]
            public string reason
            {
                get { return _reason; }
                set { if (_reason != value) { NotifyPropertyChanging("reason"); _reason = value; NotifyPropertyChanged("reason"); } }
            }
            [DataMember(EmitDefaultValue=false)]
            public string state
            {
                get { return _state; }
                // As in the outer class, the literal passed to both notify calls repeats the
                // property name, so a rename must update it by hand to keep reporting the same
                // name.
                set { if (_state != value) { NotifyPropertyChanging("state"); _state = value; NotifyPropertyChanged("state"); } }
            }
		}
	}
}
