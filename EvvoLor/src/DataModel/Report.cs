/*
 * Carries the reporter id, report kind, text and URL of a report attached to a
 * ContentModerationStatus, with each string setter notifying only on a change.
 */
namespace EvvoLor.DataModel
{
    public class Report : ScbeSubObject
    {
        /// <summary>
        /// Declares no DataMember attributes, although ContentModerationStatus marks its report
        /// member as one.
        /// </summary>
        private string _reporterId;
        public string reporterId
        {
            get
            {
                return _reporterId;
            }
            set
            {
                // Strings compare by ordinal value, so writing "abc" over "abc" is silent, but
                // writing "Abc" over "abc" raises both events.
                if (_reporterId != value)
                {
                    NotifyPropertyChanging("reporterId");
                    _reporterId = value;
                    NotifyPropertyChanged("reporterId");
                }
            }
        }

        private string _reportKind;
        public string reportKind
        {
            get
            {
                return _reportKind;
            }
            set
            {
                if (_reportKind != value)
                {
                    NotifyPropertyChanging("reportKind");
                    _reportKind = value;
                    NotifyPropertyChanged("reportKind");
                }
            }
        }

        private string _text;
        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                // Text is stored as given; empty and null are distinct, so replacing null with an
                // empty string notifies.
                if (_text != value)
                {
                    NotifyPropertyChanging("text");
                    _text = value;
                    NotifyPropertyChanged("text");
                }
            }
        }

        private string _url;
        public string url
        {
            get
            {
                return _url;
            }
            set
            {
                // The URL is kept as a plain string without validation.
                if (_url != value)
                {
                    NotifyPropertyChanging("url");
                    _url = value;
                    NotifyPropertyChanged("url");
                }
            }
        }
    }
}
