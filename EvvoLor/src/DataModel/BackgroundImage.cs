/*
 * Groups four Image references for a background picture in different sizes. Each setter checks for
 * a change, then raises a changing notification, stores the reference and raises a changed one.
 */
namespace EvvoLor.DataModel
{
    public class BackgroundImage : ScbeSubObject
    {
        private Image _imageThumbnail;
        public Image imageThumbnail
        {
            get
            {
                return _imageThumbnail;
            }
            set
            {
                // Assigning the instance already held raises no events, while assigning null over
                // a set image clears the slot and does raise them.
                if (_imageThumbnail != value)
                {
                    NotifyPropertyChanging("imageThumbnail");
                    _imageThumbnail = value;
                    NotifyPropertyChanged("imageThumbnail");
                }
            }
        }

        private Image _imageMedium;
        public Image imageMedium
        {
            get
            {
                return _imageMedium;
            }
            set
            {
                // The four slots follow the same pattern and are independent, so setting one
                // leaves the others as they were, possibly null.
                if (_imageMedium != value)
                {
                    NotifyPropertyChanging("imageMedium");
                    _imageMedium = value;
                    NotifyPropertyChanged("imageMedium");
                }
            }
        }

        private Image _imageSmall;
        public Image imageSmall
        {
            get
            {
                return _imageSmall;
            }
            set
            {
                // Nothing copies or scales one size into another; each slot holds only what was
                // assigned to it.
                if (_imageSmall != value)
                {
                    NotifyPropertyChanging("imageSmall");
                    _imageSmall = value;
                    NotifyPropertyChanged("imageSmall");
                }
            }
        }

        private Image _imageOriginal;
        public Image imageOriginal
        {
            get
            {
                return _imageOriginal;
            }
            set
            {
                if (_imageOriginal != value)
                {
                    // The changing notification is sent while the field still holds the old image,
                    // and the changed one after the new image is stored.
                    NotifyPropertyChanging("imageOriginal");
                    _imageOriginal = value;
                    NotifyPropertyChanged("imageOriginal");
                }
            }
        }
    }
}
