/*
 * Holds three boolean flags as a sub-object. Each setter acts only when the value actually
 * differs: it raises a changing notification, stores the flag, then raises a changed notification.
 * Setting a flag to its current value does nothing, so listeners never see duplicate events.
 */
namespace EvvoLor.DataModel
{
    public class Access : ScbeSubObject
    {
        private bool _edited;
        public bool edited
        {
            get
            {
                return _edited;
            }
            set
            {
                // Comparing first keeps repeated writes of the same value from firing events; for
                // example, setting true twice raises only one pair.
                if (_edited != value)
                {
                    NotifyPropertyChanging("edited");
                    _edited = value;
                    NotifyPropertyChanged("edited");
                }
            }
        }

        private bool _published;
        public bool published
        {
            get
            {
                return _published;
            }
            set
            {
                if (_published != value)
                {
                    NotifyPropertyChanging("published");
                    _published = value;
                    NotifyPropertyChanged("published");
                }
            }
        }

        private bool _visibleOutsideCircle;
        public bool visibleOutsideCircle
        {
            get
            {
                return _visibleOutsideCircle;
            }
            set
            {
                if (_visibleOutsideCircle != value)
                {
                    NotifyPropertyChanging("visibleOutsideCircle");
                    _visibleOutsideCircle = value;
                    NotifyPropertyChanged("visibleOutsideCircle");
                }
            }
        }
    }
}
