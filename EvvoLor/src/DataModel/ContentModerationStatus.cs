/*
 * Holds a moderation state string and an optional Report as a serializable sub-object, used by
 * both Collection and SocialUser; null members are omitted when serialized.
 */
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    [DataContract]
    public class ContentModerationStatus : ScbeSubObject
    {

        private string _contentModerationState;
        [DataMember(EmitDefaultValue = false)]
        public string contentModerationState
        {
            get
            {
                return _contentModerationState;
            }
            set
            {
                // The string comparison is case-sensitive, so changing only the letter case still
                // notifies.
                if (_contentModerationState != value)
                {
                    NotifyPropertyChanging("contentModerationState");
                    _contentModerationState = value;
                    NotifyPropertyChanged("contentModerationState");
                }
            }
        }

        private Report _report;
        [DataMember(EmitDefaultValue = false)]
        public Report report
        {
            get
            {
                return _report;
            }
            set
            {
                // Replacing the report with a different instance or with null raises both
                // notifications; reassigning the same one raises none.
                if (_report != value)
                {
                    NotifyPropertyChanging("report");
                    _report = value;
                    NotifyPropertyChanged("report");
                }
            }
        }
    }
}
