using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CydeNo.OneWorld.Extended;
using CydeNo.OneWorld.I18n;
using CydeNo.OneWorld.Objects.Routing;

namespace CydeNo.OneWorld
{
    /// <summary>
    ///     Implementation of an abstract info bubble content model which constructs all the
    ///     necessary properties of such content model and notifies you when these properties are changed.
    /// </summary>
    [DataContract(Name = "PositionInfoBubbleData")]
    [InfoBubbleType(typeof (PositionBubble))]
    public class PositionInfoBubbleData : DescriptionInfoBubbleData
    {
        /// <summary>
        /// A distance of -1 marks "no distance"; DistanceVisibility collapses for any negative
        /// value.
        /// </summary>
        protected const int DisableDistance = -1;
        private DistanceValueConverter distanceValueConverter;
        private int distance = DisableDistance;
        private IMapSettings settings;

        /// <summary>
        ///     Initializes a new instance of the <code>PositionInfoBubbleData</code> class.
        /// </summary>
        public PositionInfoBubbleData()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <code>PositionInfoBubbleData</code> class.
        /// </summary>
        /// <param name="settings">
        ///     Contains all the data necessary for distance conversion.
        /// </param>
        /// <remarks>
        ///     For the best results, it is recommended to use this constructor
        ///     instead of default and keep the distance property updated.
        /// </remarks>
        public PositionInfoBubbleData(IMapSettings settings)
        {
            // Going through the property setter builds the distance converter for these settings
            // right away.
            Settings = settings;
        }

        /// <summary>
        ///     Distance from user to object.
        /// </summary>
        [DataMember(Name = "distance")]
        public virtual int Distance
        {
            get { return distance; }
            set
            {
                // Equal values return early, so bindings see no change notifications for a
                // repeated assignment.
                if (distance == value)
                {
                    return;
                }

                distance = value;
                // The setter raises notifications for the two derived properties as well, because
                // they are computed and have no setters of their own.
                UpdateDistanceProperty();
            }
        }

        /// <summary>
        ///     Gets or sets the address of the marker.
        /// </summary>
        [DataMember(Name = "address")]
        public virtual Address Address { get; set; }

        /// <summary>
        ///     Gets an already formated distance with the distance unit (ex. 2.1, km). Returned null in case there are no setting
        ///     for unit or Distance is not set properly (-1).
        /// </summary>
        public virtual string UnifiedDistance
        {
            get
            {
                // Without settings there are no unit preferences, so the result is an empty string
                // and DistanceVisibility stays Collapsed.
                if (Settings == null)
                {
                    return string.Empty;
                }

                // The converter is created lazily here in case it was not built by the Settings
                // setter, for example after construction through the parameterless constructor.
                if (distanceValueConverter == null)
                {
                    distanceValueConverter = new DistanceValueConverter(Settings);
                }

                return distanceValueConverter.Convert(Distance, null, false, null) as string;
            }
        }

        /// <summary>
        ///     Gets the visibility of a distance marker.
        /// </summary>
        [IgnoreDataMember]
        public virtual Visibility DistanceVisibility
        {
            get
            {
                // Both checks are needed: a value of zero or more can still format to an empty
                // string, and a negative value means no distance.
                if (Distance >= 0 && !string.IsNullOrEmpty(UnifiedDistance))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        ///     Gets or sets the setting which includes all the preferences necessary for distance conversion.
        /// </summary>
        [IgnoreDataMember]
        public IMapSettings Settings
        {
            get { return settings; }
            set
            {
                // Assigning the same settings instance keeps the existing converter.
                if (settings == value)
                {
                    return;
                }

                settings = value;
                // The converter is rebuilt whenever the settings change, so formatting always
                // follows the current unit preferences.
                distanceValueConverter = new DistanceValueConverter(settings);
            }
        }

        /// <summary>
        ///     Updates the distance property of an infobubble.
        /// </summary>
        internal void UpdateDistanceProperty()
        {
            // The order does not matter, but all three must be raised because UnifiedDistance and
            // DistanceVisibility are derived from Distance.
            OnPropertyChanged("Distance");
            OnPropertyChanged("UnifiedDistance");
            OnPropertyChanged("DistanceVisibility");
        }
    }

    /// <summary>
    ///     Infobubble data used by infobubbles with icon images on the top of their header
    /// </summary>
    [DataContract(Name = "IconInfoBubbleData")]
    [InfoBubbleType(typeof(IconBubble))]
    public class IconInfoBubbleData : PositionInfoBubbleData
    {
        private Uri iconImageUri;

        /// <summary>
        ///     Parameterless constructor necessary for xaml construction
        /// </summary>
        public IconInfoBubbleData()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <code>IconInfoBubbleData</code> class.
        /// </summary>
        /// <param name="settings">Contains all the data necessary for distance conversion.</param>
        public IconInfoBubbleData(IMapSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        ///     Gets or sets the unified resource identifier (URI) for the image shown at top of an information bubble.
        /// </summary>
        public Uri IconImageUri
        {
            get { return iconImageUri; }
            set
            {
                // A null value is ignored, so the previous icon and image source stay in place and
                // the icon cannot be cleared this way.
                if (value != null)
                {
                    iconImageUri = value;
                    // The image source is replaced and notified explicitly, because the
                    // auto-property IconImageSource raises nothing itself.
                    IconImageSource = new BitmapImage(iconImageUri);
                    OnPropertyChanged("IconImageSource");
                }
            }
        }

        /// <summary>
        ///     Info bubble's icon image.
        /// </summary>
        public ImageSource IconImageSource { get; set; }
    }

    /// <summary>
    ///     Holds the data for infobubble for the reverse geocoding.
    /// </summary>
    [DataContract(Name = "RevGeoInfoBubbleData")]
    [InfoBubbleType(typeof (RevGeoBubble))]
    internal class RevGeoInfoBubbleData : PositionInfoBubbleData
    {
        public const string StateNormal = "Normal";
        public const string StateLoading = "Loading";
        public const string StateRemoved = "Removed";

        private Uri secondaryActionUri;
        private bool useMapCenter = true;
        private bool showDistance = true;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RevGeoInfoBubbleData" /> class.
        /// </summary>
        public RevGeoInfoBubbleData(ILocationSource locationSource, IMapSettings settings)
            : base(settings)
        {
            LocationSource = locationSource;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the reverse geocoding of the infobubble shall be based on the center of map or the location of the <see cref="IMarker"/>
        /// </summary>
        [DataMember(Name = "usemapcenter")]
        public bool UseMapCenter
        {
            get { return useMapCenter; }
            set { useMapCenter = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the calculated distance shall be shown in the InfoBubbleRevGeo
        /// </summary>
        [DataMember(Name = "showdistance")]
        public bool ShowDistance
        {
            get { return showDistance; }
            set { showDistance = value; }
        }

        /// <summary>
        ///     Gets an already formated distance with the distance unit (ex. 2.1 km). Returned null in case there are no setting
        ///     for unit or Distance is not set properly (-1).
        /// </summary>
        public override string UnifiedDistance
        {
            get
            {
                // A new converter is built on every read, so it always matches the current
                // Settings, even if they are null.
                var converter = new DistanceValueConverter(Settings);
                return converter.Convert(Distance, null, false, null) as string;
            }
        }

        /// <summary>
        ///     Gets the visibility of distance marker.
        /// </summary>
        public override Visibility DistanceVisibility
        {
            get
            {
                // The checks run in order. LocationSource is tested for null before Status is
                // read, but Settings is dereferenced last without a null check.
                if (string.IsNullOrEmpty(UnifiedDistance)
                    || !ShowDistance
                    || Distance <= DisableDistance
                    || LocationSource == null
                    || LocationSource.Status != LocationStatus.Ready
                    || !Settings.IsPositioningEnabled)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        ///     Gets a value that indicates whether retrieved data is considered valid.
        /// </summary>
        /// <value>
        ///     A value of <c>true</c> indicates that retrieved data is valid; otherwise, <c>false</c>.
        /// </value>
        public override bool ContainsValidData
        {
            get
            {
                // Data counts as valid only when there is a title and it is not the localized
                // "unknown place" text.
                return !string.IsNullOrEmpty(Title) && !SdkResources.MAPSSDK_PLACE_UNKNOWN_PLACE.Equals(Title);
            }
        }

        /// <summary>
        ///     Gets or sets the unified resource identifier (URI) for an click event to be triggered while a user tap on an
        ///     infobubble content
        /// </summary>
        public Uri SecondaryActionUri
        {
            get { return secondaryActionUri; }
            set
            {
                secondaryActionUri = value;
                // A notification is raised even when the same URI is assigned again.
                OnPropertyChanged("SecondaryActionUri");
            }
        }

        /// <summary>
        ///     Gets the location source that is used for position
        /// </summary>
        public ILocationSource LocationSource { get; private set; }
    }
}
