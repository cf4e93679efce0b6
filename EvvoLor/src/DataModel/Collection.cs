/*
 * Describes a collection object with text, moderation, image and view-count data. Members marked
 * DataMember take part in data-contract serialization, and any that hold a default value are
 * omitted. Setters raise changing and changed notifications only on real changes, and deleted
 * reuses the base flag. modifiedTime converts the inherited millisecond update time to a UTC
 * DateTime, and viewCount can be changed only inside this assembly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// Tagged as type collection with soft delete; a subclass inherits these tags unless it
    /// declares its own.
    /// </summary>
    [DataContract]
    [ScbeType("collection")]
    [ScbeSoftDelete(true)]
    public class Collection : ScbeObject
    {
        /// <summary>
        /// When the collection was last changed: its update time (Unix milliseconds) as a date.
        /// </summary>
        public System.DateTime modifiedTime
        {
            // Multiplying milliseconds by 10000 gives 100-nanosecond ticks, and the constant is
            // the tick count of the Unix epoch. For example, updatedTime 1500 yields 15,000,000
            // ticks, 1.5 seconds after the epoch, and 0 yields the epoch itself. A result outside
            // DateTime's range throws ArgumentOutOfRangeException. Having no DataMember, this
            // value is not serialized.
            get { return new System.DateTime(updatedTime * 10000 + 621355968000000000, System.DateTimeKind.Utc); }
        }

        /// <summary>
        /// Redeclared with new only to attach DataMember. Reads and writes go straight to
        /// base.deleted, so both views share one value, and a false flag is left out of the output.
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

        private ContentModerationStatus _contentModerationStatus;
        [DataMember(EmitDefaultValue = false)]
        public ContentModerationStatus contentModerationStatus
        {
            get
            {
                return _contentModerationStatus;
            }
            set
            {
                if (_contentModerationStatus != value)
                {
                    NotifyPropertyChanging("contentModerationStatus");
                    _contentModerationStatus = value;
                    NotifyPropertyChanged("contentModerationStatus");
                }
            }
        }

        private string _landscapeImageUrl;
        [DataMember(EmitDefaultValue = false)]
        public string landscapeImageUrl
        {
            get
            {
                return _landscapeImageUrl;
            }
            set
            {
                if (_landscapeImageUrl != value)
                {
                    NotifyPropertyChanging("landscapeImageUrl");
                    _landscapeImageUrl = value;
                    NotifyPropertyChanged("landscapeImageUrl");
                }
            }
        }

        private string _portraitImageUrl;
        [DataMember(EmitDefaultValue = false)]
        public string portraitImageUrl
        {
            get
            {
                return _portraitImageUrl;
            }
            set
            {
                if (_portraitImageUrl != value)
                {
                    NotifyPropertyChanging("portraitImageUrl");
                    _portraitImageUrl = value;
                    NotifyPropertyChanged("portraitImageUrl");
                }
            }
        }

        /// <summary>
        /// The list is compared by reference, so adding to the existing list raises no
        /// notification; only assigning a different list does.
        /// </summary>
        private List<string> _spareImages;
        [DataMember(EmitDefaultValue = false)]
        public List<string> spareImages
        {
            get
            {
                return _spareImages;
            }
            set
            {
                if (_spareImages != value)
                {
                    NotifyPropertyChanging("spareImages");
                    _spareImages = value;
                    NotifyPropertyChanged("spareImages");
                }
            }
        }

        private int _viewCount;
        [DataMember(EmitDefaultValue = false)]
        public int viewCount
        {
            get
            {
                return _viewCount;
            }
            // Outside this assembly the count is read-only, so only code in this library updates
            // it.
            internal set
            {
                if (_viewCount != value)
                {
                    NotifyPropertyChanging("viewCount");
                    _viewCount = value;
                    NotifyPropertyChanged("viewCount");
                }
            }
        }

        internal string formatId()
        {
            // Quotes the local id and appends a space; for example, localId 42 gives "42" with a
            // trailing space, and a null id gives two quotes and a space.
            return string.Format("\"{0}\" ", this.localId);
        }
    }
}
