/*
 * Bundles four sized Image references for a profile picture, and SocialUser holds one. Every
 * setter compares before writing and surrounds the write with changing and changed notifications.
 */
namespace EvvoLor.DataModel
{
    public class ProfileImage : ScbeSubObject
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
                // Storing the image already held raises no events, while storing null over a set
                // image clears the slot and notifies.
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
                // The slots are independent: nothing copies or scales one size into another, so
                // any of them may stay null.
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
                // Writes follow the same order as in the other slots: changing, then assignment,
                // then changed.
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
                // No attributes mark these members for a data contract, unlike those of Waypoint
                // and Mode.
                if (_imageOriginal != value)
                {
                    NotifyPropertyChanging("imageOriginal");
                    _imageOriginal = value;
                    NotifyPropertyChanged("imageOriginal");
                }
            }
        }
    }
}
