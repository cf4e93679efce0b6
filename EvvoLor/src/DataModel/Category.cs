using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace EvvoLor.DataModel
{
    [DataContract]
    public class Category : MelsanorSubObject
    {
        /// <summary>
        /// categoryId is kept verbatim; the semicolon-separated ids are never split or validated
        /// here.
        /// </summary>
        private string _categoryId;
        /// <summary>
        /// name is stored as one string; the comma-joined hierarchy is not split here.
        /// </summary>
        private string _name;
        /// <summary>
        /// Nothing limits iconURL to five entries or fixes their order, so a reader must not assume
        /// an index maps to a size.
        /// </summary>
        private List<string> _iconURL;

        /// <summary>
        /// Serializable for the MelsanorServer. Category ID string according to ObjectTypeId structure which has format: "[name.language]:[psgtype_value];", it is associated with official document XX.Y (LinK LOKAL - Typology of Locations), e.g. "1.5465658;2.2009993;2.2010013".
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string categoryId
        {
            get
            {
                return _categoryId;
            }
            set
            {
                if (_categoryId != value)
                {
                    NotifyPropertyChanging("categoryId");
                    _categoryId = value;
                    NotifyPropertyChanged("categoryId");
                }
            }
        }

        /// <summary>
        /// Serializable for the MelsanorServer. The name of the category concatenates categories in hierarchy, e.g. “Mail, Point of Interest”.
        /// </summary>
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

        /// <summary>
        /// Serializable for the MelsanorServer. Contains 5 images for the object: micro_10x10, small_16x16, medium_48x48, large_64x64, and for POI only - very_large-128x128. Each image size is presented with the string value for the url of the icon, depending on the bounding box size.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<string> iconURL
        {
            get
            {
                return _iconURL;
            }
            set
            {
                // Lists compare by reference, so adding a URL to the current list raises no change
                // events; a null list is omitted from JSON.
                if (_iconURL != value)
                {
                    NotifyPropertyChanging("iconURL");
                    _iconURL = value;
                    NotifyPropertyChanged("iconURL");
                }
            }
        }
    }
}
