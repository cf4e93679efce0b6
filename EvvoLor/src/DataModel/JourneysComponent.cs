/*
 * Holds an x and y position and a visible flag for a component, with setters that notify listeners
 * only on an actual change.
 */
namespace EvvoLor.DataModel
{
    public class JourneysComponent : ScbeSubObject
    {
        private int _ycoord;
        public int ycoord
        {
            get
            {
                return _ycoord;
            }
            set
            {
                // There is no bounds check, so any int, including a negative one, is accepted.
                if (_ycoord != value)
                {
                    NotifyPropertyChanging("ycoord");
                    _ycoord = value;
                    NotifyPropertyChanged("ycoord");
                }
            }
        }

        /// <summary>
        /// The field defaults to 0 until it is first set.
        /// </summary>
        private int _xcoord;
        public int xcoord
        {
            get
            {
                return _xcoord;
            }
            set
            {
                if (_xcoord != value)
                {
                    NotifyPropertyChanging("xcoord");
                    _xcoord = value;
                    NotifyPropertyChanged("xcoord");
                }
            }
        }

        private bool _visible;
        public bool visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // Toggling raises the changing event, flips the flag, then raises the changed
                // event; writing the same value does nothing.
                if (_visible != value)
                {
                    NotifyPropertyChanging("visible");
                    _visible = value;
                    NotifyPropertyChanged("visible");
                }
            }
        }
    }
}
