/*
 * Describes one image by pixel height, width and a URL string, with change notifications raised
 * around each write that alters a value.
 */
namespace EvvoLor.DataModel
{
    public class Image : ScbeSubObject
    {
        private int _height;
        public int height
        {
            get
            {
                return _height;
            }
            set
            {
                // Height and width are plain ints with no range check, so zero or negative values
                // are stored as given.
                if (_height != value)
                {
                    NotifyPropertyChanging("height");
                    _height = value;
                    NotifyPropertyChanged("height");
                }
            }
        }

        private int _width;
        public int width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width != value)
                {
                    NotifyPropertyChanging("width");
                    _width = value;
                    NotifyPropertyChanged("width");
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
                // The URL is stored as raw text and is not validated or parsed.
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
