/*
 * Stores integer x and y coordinates and a visibility flag for a component, raising change
 * notifications around each write only when the value differs.
 */
namespace EvvoLor.DataModel
{
    public class CirclesComponent : ScbeSubObject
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
                // Ints compare by value, so writing 10 over 10 raises nothing, while writing 10
                // over 0 raises changing and then changed.
                if (_ycoord != value)
                {
                    NotifyPropertyChanging("ycoord");
                    _ycoord = value;
                    NotifyPropertyChanged("ycoord");
                }
            }
        }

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
                // A new instance starts with coordinates 0 and visible false until these are set.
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
