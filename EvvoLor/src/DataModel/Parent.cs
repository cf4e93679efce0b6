/*
 * Identifies a parent by an id string and a type string, each serialized only when it is not null.
 */
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [DataContract]
    public class Parent : ScbeSubObject
    {
        /// <summary>
        /// This id has its own backing field, unlike the redeclared id in FavoritesUser, which
        /// writes to the base object.
        /// </summary>
        private string _id;
        [DataMember(EmitDefaultValue = false)]
        public string id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    NotifyPropertyChanging("id");
                    _id = value;
                    NotifyPropertyChanged("id");
                }
            }
        }

        private string _type;
        [DataMember(EmitDefaultValue = false)]
        public string type
        {
            get
            {
                return _type;
            }
            set
            {
                // Both setters notify only when the string changes, and the comparison is
                // case-sensitive.
                if (_type != value)
                {
                    NotifyPropertyChanging("type");
                    _type = value;
                    NotifyPropertyChanged("type");
                }
            }
        }
    }
}
