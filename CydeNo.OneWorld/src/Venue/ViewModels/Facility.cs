/*
 * Groups the venue spaces that share a facility category into one selectable item, with a
 * FloorFacility for each floor those spaces sit on. Spaces enter through AddSpace or the Space
 * constructor, and the first one sets Id, Name, Floor and IconUrl. The current Floor decides which
 * FloorFacility answers Center, Centers, BoundingBox and SelectedSpace, and TrySelectFloor or
 * TrySelectSpace move it. Static dictionaries decide which spaces count as facilities and map
 * category ids to display names; they come from an embedded JSON resource or from
 * SetCategoryNames. Icon loads lazily through IconsHelper and raises PropertyChanged when an
 * online download completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Helpers;
using Space = CydeNo.OneWorld.Venue.Dto.Space;

namespace CydeNo.OneWorld.Venue.ViewModels
{
    [DataContract(Name = "Facility")]
    public class Facility : ISpace, INotifyPropertyChanged
    {
        /// <summary>
        /// Prepended to a category value to form ids such as VENUEMAPS_CAT_cafe, which are the keys
        /// of both category-name dictionaries.
        /// </summary>
        private const string CategoryPrefix         = "VENUEMAPS_CAT_";

        /// <summary>
        /// Guards writes to defaultCategoryNames made by the static initializer and by
        /// SetCategoryNames.
        /// </summary>
        private static readonly Object Locker       = new object();
        private static Dictionary<string, string> defaultCategoryNames;
        /// <summary>
        /// Optional names that take precedence over the defaults in GetNameFromId.
        /// </summary>
        private static Dictionary<string, string> currentCategoryNames;

        /// <summary>
        /// One entry per floor this facility appears on. It is not a data member, so it is rebuilt
        /// from spaces and is not restored by deserialization.
        /// </summary>
        private Dictionary<Floor, FloorFacility> floorFacilities;
        private System.Windows.Media.Imaging.BitmapImage icon;

        public Facility()
        {
            this.floorFacilities                    = new Dictionary<Floor, FloorFacility>();
        }

        /// <summary>
        /// DataContract deserialization does not run constructors, so the map is created here;
        /// without it, a later AddSpace would hit a null dictionary.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.floorFacilities                    = new Dictionary<Floor, FloorFacility>();
        }

        public Facility(Space space)
            : this()
        {
            Initialize(space);
            // Stores the space under its floor using the Id that Initialize has just set.
            AddSpace(space);
        }

        static Facility()
        {
            // Loads the embedded default names once for the type. If loading fails the dictionary
            // stays null, and IsFacility then returns false for every space.
            if (defaultCategoryNames == null)
            {
                InitializeDefaultCategoryNames();
            }
        }

        // ReSharper disable once EventNeverSubscribedTo.Local
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public Floor Floor { get; set; }

        public List<Floor> Floors
        {
            get { return this.floorFacilities.Keys.ToList(); }
        }

        /// <summary>
        /// These members index the map by the current Floor, so they throw if Floor is not a key.
        /// The methods of this class set Floor only to a floor that is already a key or is added
        /// right after.
        /// </summary>
        public List<GeoCoordinate> Centers
        {
            get { return this.floorFacilities[Floor].Centers; }
        }

        public GeoCoordinate Center
        {
            get { return this.floorFacilities[Floor].Center; }
        }

        public Space SelectedSpace
        {
            get { return this.floorFacilities[Floor].SelectedSpace; }
        }

        public FloorFacility SelectedFloorFacility
        {
            get { return this.floorFacilities[Floor]; }
        }

        public LocationRectangle BoundingBox
        {
            get { return this.floorFacilities[Floor].BoundingBox; }
        }

        [DataMember]
        public string IconUrl { get; set; }

        public System.Windows.Media.Imaging.BitmapImage Icon
        {
            get
            {
                // The icon is requested again while it is unset or still the shared fallback
                // image, so a later successful download can replace it.
                if (icon == null || icon == IconsHelper.Current.GetIcon("fallback"))
                {
                    // Subscribes before asking, so a download that IconsHelper finishes later
                    // reaches this instance. The handler is removed at once if an icon is returned
                    // now.
                    IconsHelper.Current.GetOnlineIconCompleted += this.OnGetOnlineIconCompleted;
                    this.icon = IconsHelper.Current.GetIcon(IconUrl);
                    if (this.icon != null)
                    {
                        IconsHelper.Current.GetOnlineIconCompleted -= this.OnGetOnlineIconCompleted;
                    }
                    else
                    {
                        // When IconsHelper returns nothing, a BitmapImage pointing at the online
                        // copy is shown in the meantime.
                        this.icon = GetOnlineIcon(IconUrl);
                    }
                }
                return this.icon;
            }
        }

        /// <summary>
        /// A null argument leaves that dictionary unchanged, so either set of names can be replaced
        /// on its own.
        /// </summary>
        public static void SetCategoryNames(Dictionary<string, string> defaultNames, Dictionary<string, string> currentNames)
        {
            if (defaultNames != null)
            {
                lock (Locker)
                {
                    defaultCategoryNames = defaultNames;
                }
            }
            if (currentNames != null)
            {
                currentCategoryNames = currentNames;
            }
        }

        public static bool IsFacility(Space space)
        {
            // A space is a facility only if it has an icon URL, Facility content, and a category
            // id that is a key of the default names. Before those names are loaded, no space
            // qualifies.
            return (space.IconUrl != null) && (space.Content != null) &&
                   (space.Content.Type == SpaceType.Facility) &&
                   !string.IsNullOrEmpty(GetId(space)) &&
                   (defaultCategoryNames != null) &&
                   (defaultCategoryNames.ContainsKey(GetId(space)));
        }

        public static string GetId(Space space)
        {
            // Requires more than one category key and takes the value of the first key other than
            // "id" in enumeration order. For example, {id: 7, type: cafe} gives
            // VENUEMAPS_CAT_cafe, while a category with a single key gives null.
            if ((space.Content != null) && (space.Content.Category != null) && (space.Content.Category.Keys.Count > 1))
            {
                Dictionary<string, string> category         = space.Content.Category;
                string key                                  = category.Keys.ToArray().FirstOrDefault(k => k != "id");
                if (!string.IsNullOrEmpty(key))
                {
                    return CategoryPrefix + category[key];
                }
            }
            return null;
        }

        public static string GetNameFromId(string categoryId)
        {
            // Current names win over defaults, and an id found in neither gives null.
            if (currentCategoryNames != null && currentCategoryNames.ContainsKey(categoryId))
            {
                return currentCategoryNames[categoryId];
            }
            if (defaultCategoryNames != null && defaultCategoryNames.ContainsKey(categoryId))
            {
                return defaultCategoryNames[categoryId];
            }
            return null;
        }

        /// <summary>
        /// A facility created with the parameterless constructor takes its identity from the first
        /// space added. A space on a floor already present joins that floor's FloorFacility;
        /// otherwise it starts a new one.
        /// </summary>
        public void AddSpace(Space space)
        {
            if (string.IsNullOrEmpty(Id))
            {
                Initialize(space);
            }

            if (this.floorFacilities.ContainsKey(space.Floor))
            {
                this.floorFacilities[space.Floor].AddSpace(Id, space);
            }
            else
            {
                this.floorFacilities.Add(space.Floor, new FloorFacility(Id, space));
            }
        }

        public bool TrySelectSpace(Space space)
        {
            // Floor changes only when that floor's FloorFacility holds a matching space.
            if (this.floorFacilities.ContainsKey(space.Floor) && this.floorFacilities[space.Floor].TrySelectSpace(space))
            {
                Floor                                   = space.Floor;
                return true;
            }
            return false;
        }

        public void SelectNearestSpace(GeoCoordinate geoCoordinate)
        {
            this.floorFacilities[Floor].SelectNearestSpace(geoCoordinate);
        }

        public void SelectNearestSpace(Space space, List<Connector> connectors)
        {
            this.floorFacilities[Floor].SelectNearestSpace(space, connectors);
        }

        public bool TrySelectFloor(Floor floor)
        {
            if (this.floorFacilities.ContainsKey(floor))
            {
                Floor                                   = floor;
                return true;
            }
            return false;
        }

        public bool TrySelectFloor(int floorIndex)
        {
            // Finds the floor by its Index. If none matches, the method returns false and Floor is
            // left unchanged.
            Floor floor                                 = this.floorFacilities.Keys.FirstOrDefault(f => f.Index == floorIndex);
            return (floor != null) && TrySelectFloor(floor);
        }

        public List<GeoCoordinate> GetCenters(Floor floor)
        {
            return this.floorFacilities.ContainsKey(floor) ? this.floorFacilities[floor].Centers : null;
        }

        public List<GeoCoordinate> GetCenters(int floorIndex)
        {
            // Returns null when no floor of this facility has that index.
            Floor floor                                 = this.floorFacilities.Keys.FirstOrDefault(f => f.Index == floorIndex);
            return floor == null ? null : GetCenters(floor);
        }

        public VenueObject ToVenueObject(string buildingId, LocationRectangle buildingBoundingBox)
        {
            // Builds the object from the current floor's selected space, then replaces the space's
            // name with the facility's category name as the title.
            VenueObject venueObject                     = this.SelectedFloorFacility.ToVenueObject(buildingId, buildingBoundingBox);
            venueObject.Title                           = Name;
            return venueObject;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if ((PropertyChanged != null) && (!string.IsNullOrEmpty(propertyName)))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static void InitializeDefaultCategoryNames()
        {
            try
            {
                // The resource stream is disposed after parsing, and the ?? keeps any names
                // already set through SetCategoryNames. Any exception is swallowed, which leaves
                // the defaults null.
                using (Stream iconStream = Application.GetResourceStream(new Uri("/CydeNo.OneWorld;component/Venue/facilities.json", UriKind.Relative)).Stream)
                {
                    lock (Locker)
                    {
                        defaultCategoryNames        = defaultCategoryNames ?? ServiceHelper.DeserializeJson<Dictionary<string, string>>(iconStream);
                    }
                }
            }
            catch
            {
            }
        }

        private System.Windows.Media.Imaging.BitmapImage GetOnlineIcon(string iconUrl)
        {
            // Keeps only the last path segment of the icon URL and appends it to a fixed online
            // icon base address.
            Uri uri                                     = new Uri("http://icons.cdn.example/p/d/places2/icons/venuemaps/" + iconUrl.Split('/').Last(), UriKind.Absolute);
            return new System.Windows.Media.Imaging.BitmapImage(uri);
        }

        private void Initialize(Space space)
        {
            Id                                          = GetId(space);
            // Name stays null when the space has no category id or when the id has no known name.
            Name                                        = Id == null ? null : GetNameFromId(Id);
            Floor                                       = space.Floor;
            IconUrl                                     = space.IconUrl;
        }

        private void OnGetOnlineIconCompleted(object sender, string e)
        {
            // The completion event fires for every downloaded icon, so only this facility's URL is
            // handled. The handler then unsubscribes, reloads the icon through IconsHelper and
            // notifies bindings.
            if (e == IconUrl)
            {
                IconsHelper.Current.GetOnlineIconCompleted -= this.OnGetOnlineIconCompleted;
                this.icon = IconsHelper.Current.GetIcon(IconUrl);
                OnPropertyChanged("Icon");
            }
        }
    }
}
