/*
 * Stores a mode type string, a transport-modes string and a list of option strings as a
 * data-contract sub-object, with null values omitted from the serialized output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [DataContract]
    public class Mode : ScbeSubObject
    {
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
                if (_type != value)
                {
                    NotifyPropertyChanging("type");
                    _type = value;
                    NotifyPropertyChanged("type");
                }
            }
        }

        /// <summary>
        /// This is a single string rather than a list, and the code does not split or validate it.
        /// </summary>
        private string _transportModes;
        [DataMember(EmitDefaultValue = false)]
        public string transportModes
        {
            get
            {
                return _transportModes;
            }
            set
            {
                if (_transportModes != value)
                {
                    NotifyPropertyChanging("transportModes");
                    _transportModes = value;
                    NotifyPropertyChanged("transportModes");
                }
            }
        }

        private List<string> _options;
        [DataMember(EmitDefaultValue = false)]
        public List<string> options
        {
            get
            {
                return _options;
            }
            set
            {
                // The list is compared by reference, so changing the current list in place raises
                // nothing. An empty list replacing null does notify and is serialized, since only
                // null is omitted.
                if (_options != value)
                {
                    NotifyPropertyChanging("options");
                    _options = value;
                    NotifyPropertyChanged("options");
                }
            }
        }
    }
}
