/*
 * Models a social user profile: names, language, country, username, display name, bio, profile and
 * background images, access flags, component layout data, image history lists and moderation
 * status. It overrides the inherited deleted flag with its own backing field and is tagged without
 * soft delete. Each setter compares the incoming value with the stored one and, only when they
 * differ, raises a changing notification, stores the value and raises a changed notification. No
 * member carries a data-contract attribute.
 */
using System.Collections.Generic;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// Tagged as type socialUser with soft delete off; the deleted flag still exists and notifies
    /// on change.
    /// </summary>
    [ScbeType("socialUser")]
    [ScbeSoftDelete(false)]
    public class SocialUser : ScbeObject
    {
        /// <summary>
        /// This is the backing store for the override below. This class never reads or writes
        /// base.deleted, so the two values can differ.
        /// </summary>
        private bool _deleted;
        /// <summary>
        /// As an override of a virtual member, this body also runs when deleted is read or written
        /// through a ScbeObject reference, unlike the new redeclarations in Collection, Place and
        /// FavoriteRoute.
        /// </summary>
        public override bool deleted
        {
            get
            {
                return _deleted;
            }
            set
            {
                // Unlike those redeclarations, this setter raises the changing and changed
                // notifications itself, and only on a real change.
                if (_deleted != value)
                {
                    NotifyPropertyChanging("deleted");
                    _deleted = value;
                    NotifyPropertyChanged("deleted");
                }
            }
        }

        /// <summary>
        /// Given and family names are held separately; nothing here joins them into displayName,
        /// which is set on its own.
        /// </summary>
        private string _nameGiven;
        public string nameGiven
        {
            get
            {
                return _nameGiven;
            }
            set
            {
                if (_nameGiven != value)
                {
                    NotifyPropertyChanging("nameGiven");
                    _nameGiven = value;
                    NotifyPropertyChanged("nameGiven");
                }
            }
        }

        private string _nameFamily;
        public string nameFamily
        {
            get
            {
                return _nameFamily;
            }
            set
            {
                if (_nameFamily != value)
                {
                    NotifyPropertyChanging("nameFamily");
                    _nameFamily = value;
                    NotifyPropertyChanged("nameFamily");
                }
            }
        }

        /// <summary>
        /// language and countryCode are free strings, with no format or length enforced.
        /// </summary>
        private string _language;
        public string language
        {
            get
            {
                return _language;
            }
            set
            {
                if (_language != value)
                {
                    NotifyPropertyChanging("language");
                    _language = value;
                    NotifyPropertyChanged("language");
                }
            }
        }

        private string _countryCode;
        public string countryCode
        {
            get
            {
                return _countryCode;
            }
            set
            {
                if (_countryCode != value)
                {
                    NotifyPropertyChanging("countryCode");
                    _countryCode = value;
                    NotifyPropertyChanged("countryCode");
                }
            }
        }

        private string _username;
        public string username
        {
            get
            {
                return _username;
            }
            set
            {
                // The comparison is case-sensitive, so changing "Ab" to "ab" counts as a change
                // and notifies.
                if (_username != value)
                {
                    NotifyPropertyChanging("username");
                    _username = value;
                    NotifyPropertyChanged("username");
                }
            }
        }

        private string _displayName;
        public string displayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    NotifyPropertyChanging("displayName");
                    _displayName = value;
                    NotifyPropertyChanged("displayName");
                }
            }
        }

        /// <summary>
        /// Reassigning the same ProfileImage instance is silent; edits to its own image slots go
        /// through ProfileImage's setters, not this one.
        /// </summary>
        private ProfileImage _profileImage;
        public ProfileImage profileImage
        {
            get
            {
                return _profileImage;
            }
            set
            {
                if (_profileImage != value)
                {
                    NotifyPropertyChanging("profileImage");
                    _profileImage = value;
                    NotifyPropertyChanged("profileImage");
                }
            }
        }

        /// <summary>
        /// The same rule applies as for profileImage: only swapping in another BackgroundImage
        /// instance or null notifies here.
        /// </summary>
        private BackgroundImage _backgroundImage;
        public BackgroundImage backgroundImage
        {
            get
            {
                return _backgroundImage;
            }
            set
            {
                if (_backgroundImage != value)
                {
                    NotifyPropertyChanging("backgroundImage");
                    _backgroundImage = value;
                    NotifyPropertyChanged("backgroundImage");
                }
            }
        }

        private string _bio;
        public string bio
        {
            get
            {
                return _bio;
            }
            set
            {
                if (_bio != value)
                {
                    NotifyPropertyChanging("bio");
                    _bio = value;
                    NotifyPropertyChanged("bio");
                }
            }
        }

        /// <summary>
        /// The value is stored as given; this class does not compute or verify the hash.
        /// </summary>
        private string _journeysHash;
        public string journeysHash
        {
            get
            {
                return _journeysHash;
            }
            set
            {
                if (_journeysHash != value)
                {
                    NotifyPropertyChanging("journeysHash");
                    _journeysHash = value;
                    NotifyPropertyChanged("journeysHash");
                }
            }
        }

        /// <summary>
        /// Holds the edited, published and visibleOutsideCircle flags as one Access object;
        /// toggling a flag notifies on the Access, not here.
        /// </summary>
        private Access _access;
        public Access access
        {
            get
            {
                return _access;
            }
            set
            {
                if (_access != value)
                {
                    NotifyPropertyChanging("access");
                    _access = value;
                    NotifyPropertyChanged("access");
                }
            }
        }

        /// <summary>
        /// Both component objects hold x and y coordinates and a visible flag. Replacing either
        /// object notifies here, but changing a coordinate inside it does not.
        /// </summary>
        private CirclesComponent _circlesComponent;
        public CirclesComponent circlesComponent
        {
            get
            {
                return _circlesComponent;
            }
            set
            {
                if (_circlesComponent != value)
                {
                    NotifyPropertyChanging("circlesComponent");
                    _circlesComponent = value;
                    NotifyPropertyChanged("circlesComponent");
                }
            }
        }

        private JourneysComponent _journeysComponent;
        public JourneysComponent journeysComponent
        {
            get
            {
                return _journeysComponent;
            }
            set
            {
                if (_journeysComponent != value)
                {
                    NotifyPropertyChanging("journeysComponent");
                    _journeysComponent = value;
                    NotifyPropertyChanged("journeysComponent");
                }
            }
        }

        /// <summary>
        /// The history lists are compared by reference, so appending to the current list sends no
        /// notification; assign a new list instance to announce a change.
        /// </summary>
        private List<string> _profileHistory;
        public List<string> profileHistory
        {
            get
            {
                return _profileHistory;
            }
            set
            {
                if (_profileHistory != value)
                {
                    NotifyPropertyChanging("profileHistory");
                    _profileHistory = value;
                    NotifyPropertyChanged("profileHistory");
                }
            }
        }

        /// <summary>
        /// This is null until assigned, so a new user starts with no history list at all, not an
        /// empty one.
        /// </summary>
        private List<string> _backgroundHistory;
        public List<string> backgroundHistory
        {
            get
            {
                return _backgroundHistory;
            }
            set
            {
                if (_backgroundHistory != value)
                {
                    NotifyPropertyChanging("backgroundHistory");
                    _backgroundHistory = value;
                    NotifyPropertyChanged("backgroundHistory");
                }
            }
        }

        /// <summary>
        /// This is the same ContentModerationStatus type used by Collection, and only replacing the
        /// object notifies here.
        /// </summary>
        private ContentModerationStatus _contentModerationStatus;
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
    }
}
