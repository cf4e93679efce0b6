using System;
using System.Device.Location;
using System.Runtime.Serialization;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.LiveSight;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Model that defines message data to be passed between UI processes.
    /// </summary>
    [DataContract(Name = "NavigationMessage")]
    public class NavigationMessage
    {
        /// <summary>
        /// A message older than this many hours, measured in UTC from Timestamp, counts as expired
        /// in IsExpired.
        /// </summary>
        private const int MessageExpirationHoursPeriod = 24;

        /// <summary>
        /// Creates a new instance of NavigationMessage class.
        /// </summary>
        /// <param name="messageType">Message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.</param>
        public NavigationMessage(NavigationMessageType messageType)
            : this(messageType, null)
        {
        }

        /// <summary>
        /// Creates a new instance of NavigationMessage class.
        /// </summary>
        /// <param name="messageType">Message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.</param>
        /// <param name="messageData">Message data, which could be used by the uri mappers.</param>
        public NavigationMessage(NavigationMessageType messageType, object messageData)
        {
            // If reading the clock throws, Timestamp keeps its default value, and IsExpired then
            // treats the message as far older than 24 hours.
            try
            {
                Timestamp = DateTime.Now.ToUniversalTime();
            }
            catch (Exception)
            {
            }

            // Version, browser language and UI language are captured here so IsExpired can reject
            // a saved message once any of them has changed.
            Version = App.Version.ToString();
            MessageType = messageType;
            MessageData = messageData;
            BrowserLanguage = Helper.GetCurrentBrowserLanguage;
            UiLanguage = Helper.GetCurrentLanguage.ToString();
        }

        /// <summary>
        /// Gets or sets the current navigation message.
        /// </summary>
        public static NavigationMessage Current { get; set; }

        /// <summary>
        /// Gets object which represents the additional data, attached to the message.
        /// </summary>
        [IgnoreDataMember]
        public object MessageData { get; private set; }

        /// <summary>
        /// Gets or sets time of creation of this message.
        /// </summary>
        [DataMember(Name = "Timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets version of the app, which has sent the message.
        /// </summary>
        [DataMember(Name = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.
        /// </summary>
        [DataMember(Name = "MessageType")]
        public NavigationMessageType MessageType { get; set; }

        /// <summary>
        /// Gets or sets language which has been selected in OS.
        /// </summary>
        [DataMember(Name = "BrowserLanguage")]
        public string BrowserLanguage { get; set; }

        /// <summary>
        /// Gets or sets language which has been selected in the app.
        /// </summary>
        [DataMember(Name = "UiLanguage")]
        public string UiLanguage { get; set; }

        /// <summary>
        /// Gets whether or not this message object has outdated state.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is expired; otherwise, <c>false</c>.
        /// </value>
        [IgnoreDataMember]
        public bool IsExpired
        {
            get
            {
                // The version check runs first: a message saved by another app version is dropped
                // before its time or language is looked at.
                var expiredVersion = Version != App.Version.ToString();

                if (expiredVersion)
                {
                    return true;
                }

                // Both sides are in UTC, so a time-zone change between saving and restoring does
                // not shift the age. For example, a message saved at 10:00 UTC is expired after
                // 10:00 UTC the next day.
                bool expiredTime = (DateTime.Now.ToUniversalTime() - Timestamp).TotalHours > MessageExpirationHoursPeriod;

                if (expiredTime)
                {
                    return true;
                }

                // A change of either the OS language or the in-app language makes the stored state
                // stale.
                bool wrongLanguage = BrowserLanguage != Helper.GetCurrentBrowserLanguage || UiLanguage != Helper.GetCurrentLanguage.ToString();

                return wrongLanguage;
            }
        }
    }

    /// <summary>
    /// Message for advertisements of map.
    /// </summary>
    public class AdsNavigationMessage : NavigationMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdsNavigationMessage" /> class.
        /// </summary>
        public AdsNavigationMessage()
            : base(NavigationMessageType.Ads)
        {
        }

        /// <summary>
        /// Gets or sets the IsFail to say whether it has cause an exception.
        /// </summary>
        public bool IsFailed { get; set; }

        /// <summary>
        /// Gets or sets the place result URL.
        /// </summary>
        /// <value>
        /// The place result URL.
        /// </value>
        public string AdDetailsUri { get; set; }
    }

    /// <summary>
    /// Message for map navigation.
    /// </summary>
    [DataContract(Name = "MapNavigationMessage")]
    [KnownType(typeof(UIComponents.InfoBubble.Data.PlaceInfoBubbleData))]
    [KnownType(typeof(BubbleMarker))]
    public class MapNavigationMessage : NavigationMessage
    {
        /// <summary>
        /// The box and its coordinate array are kept in step through the BoundingCoordinates
        /// setter, and only the array is serialized.
        /// </summary>
        private LocationRectangle boundingBox;
        private double[] boundingCoordinates;

        /// <summary>
        /// Creates new instance of the object and copies current page state to it.
        /// </summary>
        /// <param name="type">Message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.</param>
        /// <param name="msgData">Message data, which could be used by the uri mappers.</param>
        public MapNavigationMessage(NavigationMessageType type = NavigationMessageType.ViewMap, object msgData = null)
            : this(type, msgData, MapService.Current.MapControl != null && MapService.Current.MapControl.IsTracking, -1, null, null, null)
        {
        }

        /// <summary>
        /// Creates new instance of the object and copies current page state to it.
        /// </summary>
        /// <param name="type">Message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.</param>
        /// <param name="msgData">Message data, which could be used by the uri mappers.</param>
        /// <param name="tracking">if set to <c>true</c> [tracking].</param>
        /// <param name="zoom">The zoom.</param>
        /// <param name="center">The center.</param>
        /// <param name="box">The box.</param>
        /// <param name="bubbleData">The bubble data.</param>
        public MapNavigationMessage(NavigationMessageType type, object msgData, bool tracking, double zoom, GeoCoordinate center, LocationRectangle box, IFlippable bubbleData)
            : base(type, msgData)
        {
            // Values that are not passed in are taken from the live map control. When there is no
            // control, Center stays null and a negative zoom is stored unchanged.
            var mapService = MapService.Current;

            Tracking = tracking;
            Center = center ?? (mapService.MapControl != null ? mapService.MapControl.Center : null);
            // A negative zoom means "use the current map zoom". The parameterless overload passes
            // -1 for this.
            ZoomLevel = zoom < 0 && mapService.MapControl != null ? mapService.MapControl.ZoomLevel : zoom;
            BoundingBox = box;
            // When no bubble data is given, the current info bubble state is saved from the map
            // service.
            InfoBubbleData = bubbleData ?? mapService.SaveInfoBubbleState();
        }

        /// <summary>
        /// Gets or sets map bouding box.
        /// </summary>
        [IgnoreDataMember]
        public LocationRectangle BoundingBox
        {
            get
            {
                return boundingBox;
            }

            set
            {
                // Setting the box goes through the coordinate array, so boundingBox is filled by
                // SetBoundingBoxCoordinates rather than assigned directly.
                BoundingCoordinates = Helper.BoundingBoxToDoubleArray(value);
            }
        }

        /// <summary>
        /// Gets or sets map bouding box coordinates. Lat1, Lon1, Lat2, Lon2
        /// </summary>
        [DataMember(Name = "mapboundingboxcoordinates")]
        public double[] BoundingCoordinates
        {
            get
            {
                return boundingCoordinates;
            }

            set
            {
                // This setter is the one place that updates both backing fields, so deserializing
                // the array also rebuilds BoundingBox.
                MapMathHelper.SetBoundingBoxCoordinates(value, ref boundingCoordinates, ref boundingBox);
            }
        }

        /// <summary>
        /// Gets or sets map center.
        /// </summary>
        [DataMember(Name = "mapcenter")]
        public GeoCoordinate Center { get; set; }

        /// <summary>
        /// Gets or sets current position of the info bubble.
        /// </summary>
        [DataMember(Name = "infobubbledata")]
        public IFlippable InfoBubbleData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MapNavigationMessage" /> is tracking.
        /// </summary>
        /// <value>
        ///   <c>true</c> if tracking; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "maptrackingmode")]
        public bool Tracking { get; set; }

        /// <summary>
        /// Gets or sets map zoom level.
        /// </summary>
        [DataMember(Name = "mapzoomlevel")]
        public double ZoomLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the LaunchWithLocationDisable page has been viewed
        /// </summary>
        /// <value>
        ///   <c>true</c> if the dialog has been viewed; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "islocationhandled")]
        public bool IsLocationDisabledHandled { get; set; }

        /// <summary>
        /// Applies the map state.
        /// </summary>
        /// <param name="applyBubbleData">if set to <c>true</c> applies bumble data.</param>
        public virtual void ApplyMapState(bool applyBubbleData = true)
        {
            // Bubble state is applied before the map null check, so it is restored even when there
            // is no map control.
            if (applyBubbleData)
            {
                MapService.Current.ApplyInfoBubbleState(InfoBubbleData);
            }
            
            var map = MapService.Current.MapControl;

            if (map == null)
            {
                return;
            }
            
            var bbox = BoundingBox;
            var isbboxValid = Helper.IsLocationRectangleValid(bbox);

            // A valid bounding box wins over center and zoom; only one of the two ways of placing
            // the view is used.
            if (isbboxValid)
            {
                map.SetView(MapAnimationKind.None, bbox);
            }
            else
            {
                if (Center != null && !Center.IsUnknown)
                {
                    map.Center = Center;
                }
                
                // Zoom values of -1 or below are treated as "not set" and leave the current map
                // zoom alone.
                if (ZoomLevel > -1)
                {
                    map.ZoomLevel = ZoomLevel;
                }
            }

            // Tracking is restored last, after the view has been placed.
            MapService.Current.IsMapTracking = Tracking;
        }

        /// <summary>
        /// Copies the current state to the specified object.
        /// </summary>
        /// <param name="msg">The message object.</param>
        /// <param name="copyOnlyPosition">if set to <c>true</c> copies only center and zoom level.</param>
        /// <param name="applyBubbleData">if set to <c>false</c> keeps the target's info bubble data.</param>
        public void CopyTo(MapNavigationMessage msg, bool copyOnlyPosition = false, bool applyBubbleData = true)
        {
            if (msg == null)
            {
                return;
            }

            // BoundingBox is copied through its setter, so the target gets a coordinate array
            // rebuilt from this box.
            msg.BoundingBox = BoundingBox;
            msg.Center = Center;
            msg.ZoomLevel = ZoomLevel;

            if (copyOnlyPosition)
            {
                return;
            }

            if (applyBubbleData)
            {
                msg.InfoBubbleData = InfoBubbleData;
            }
            msg.Tracking = Tracking;
        }
    }

    /// <summary>
    /// Message for map list navigation.
    /// </summary>
    [DataContract(Name = "MapListNavigationMessage")]
    public class MapListNavigationMessage : MapNavigationMessage
    {
        /// <summary>
        /// Creates new instance of the object and sets the current state.
        /// </summary>
        /// <param name="type">Message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.</param>
        /// <param name="msgData">Message data, which could be used by the uri mappers.</param>
        /// <param name="tracking">Is map in tracking mode.</param>
        /// <param name="zoom">Map zoom.</param>
        /// <param name="center">Map center.</param>
        /// <param name="box">Map bounding box.</param>
        /// <param name="bubbleData">Info bubble data.</param>
        /// <param name="expandableComponentData">Expandable control current state.</param>
        public MapListNavigationMessage(NavigationMessageType type, object msgData, bool tracking, double zoom, GeoCoordinate center, LocationRectangle box, IFlippable bubbleData, ExpandableComponentData expandableComponentData)
            : base(type, msgData, tracking, zoom, center, box, bubbleData)
        {
            ExpandableComponentData = expandableComponentData;
        }

        /// <summary>
        /// Creates new instance of the object and copies current page state to it.
        /// </summary>
        /// <param name="type">Message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.</param>
        /// <param name="msgData">Message data, which could be used by the uri mappers.</param>
        /// <param name="expandableComponentData">Expandable control current state.</param>
        public MapListNavigationMessage(NavigationMessageType type = NavigationMessageType.Unknown, object msgData = null, ExpandableComponentData expandableComponentData = null)
            : base(type, msgData)
        {
            ExpandableComponentData = expandableComponentData;
        }

        /// <summary>
        /// Gets or sets expandable control current state.
        /// </summary>
        [DataMember(Name = "expandablecomponentdata")]
        public ExpandableComponentData ExpandableComponentData { get; set; }

        /// <summary>
        /// Applies list expand state.
        /// </summary>
        /// <param name="expandableComponent">The expandable component.</param>
        public void ApplyListState(ExpandableComponent expandableComponent)
        {
            if (ExpandableComponentData != null)
            {
                expandableComponent.RestoreState(ExpandableComponentData);
            }
        }

        /// <summary>
        /// Copies the current state to the specified object.
        /// </summary>
        /// <param name="msg">The message object.</param>
        public void CopyTo(MapListNavigationMessage msg)
        {
            if (msg == null)
            {
                return;
            }

            // The base copy also includes the bubble data and tracking, because copyOnlyPosition
            // is false.
            CopyTo(msg, false);
            msg.ExpandableComponentData = ExpandableComponentData;
        }
    }
    /// <summary>
    /// Message for AR mode navigation.
    /// </summary>
    [DataContract(Name = "ArNavigationMessage")]
    public class ArNavigationMessage : MapListNavigationMessage
    {
        public ArNavigationMessage(NavigationMessageType type, object msgData, bool tracking, double zoom, GeoCoordinate center, LocationRectangle box, IFlippable bubbleData, ExpandableComponentData expandableComponentData, ArData arData, SearchResult[] placesResults, string headerText)
            : base(type, msgData, tracking, zoom, center, box, bubbleData, expandableComponentData)
        {
            ArData = arData;
            PlacesResults = placesResults;
            HeaderText = headerText;
        }
        
        public ArNavigationMessage(NavigationMessageType type = NavigationMessageType.Unknown, object msgData = null, ExpandableComponentData expandableComponentData = null, ArData arData = null, SearchResult[] placesResults = null, string headerText = null)
            : base(type, msgData, expandableComponentData)
        {
            ArData = arData;
            PlacesResults = placesResults;
            HeaderText = headerText;
        }

        /// <summary>
        /// Gets or sets AR current state.
        /// </summary>
        [DataMember(Name = "arData")]
        public ArData ArData { get; set; }
        
        /// <summary>
        /// Gets or sets place results.
        /// </summary>
        [DataMember(Name = "placesResults")]
        public SearchResult[] PlacesResults { get; set; }
        
        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        [DataMember(Name = "headerText")]
        public string HeaderText { get; set; }
        
        /// <summary>
        /// Copies the current state to the specified object.
        /// </summary>
        /// <param name="msg">The message object.</param>
        public void CopyTo(ArNavigationMessage msg)
        {
            if (msg == null)
            {
                return;
            }
            
            // This calls the MapListNavigationMessage overload, which copies the map state and the
            // expandable list state before the AR fields.
            base.CopyTo(msg);
            msg.ArData = ArData;
            msg.PlacesResults = PlacesResults;
            msg.HeaderText = HeaderText;
        }
    }   

    /// <summary>
    /// Message for navigation to collections page.
    /// </summary>
    [DataContract(Name = "CollectionsNavigationMessage")]
    [KnownType(typeof(Place))]
    public class CollectionsNavigationMessage : ArNavigationMessage
    {
        /// <summary>
        /// This constructor goes through the parameterless base chain, so the map center, zoom and
        /// bubble state are taken from the current map.
        /// </summary>
        public CollectionsNavigationMessage()
            : base(NavigationMessageType.Collections)
        {            
        }

        public CollectionsNavigationMessage(Collection currentCollection, ExpandableComponentData expandableComponentData, ArData arData, SearchResult firstVisibleCollectedItem = null)
            : base(NavigationMessageType.Collections, null, expandableComponentData, arData) 
        {
            FirstVisibleCollectedItem = firstVisibleCollectedItem;
            CurrentCollection = currentCollection;
        }

        /// <summary>
        /// Gets or sets the first visible collection result to be displayed on the Collection Page.
        /// </summary>
        [DataMember(Name = "firstVisibleCollectedItem")]
        public SearchResult FirstVisibleCollectedItem { get; set; }

        /// <summary>
        /// Gets or sets selected collection.
        /// </summary>
        [DataMember(Name = "currentCollection")]
        public Collection CurrentCollection { get; set; }
    }

    /// <summary>
    /// Message for navigating to add/rename favorite pages.
    /// </summary>
    [DataContract(Name = "EditControlPageNavigationMessage")]
    public class EditControlPageNavigationMessage : NavigationMessage
    {
        /// <summary>
        /// Creates new instance of the object and copies current page state to it.
        /// </summary>
        /// <param name="type">Message type from a <see cref="NavigationMessageType"/> enumerator. Could not be null.</param>
        public EditControlPageNavigationMessage(NavigationMessageType type, bool isAddingItem = false)
            : base(type)
        {
            IsAddingItem = isAddingItem;
        }

        /// <summary>
        /// Gets or sets the text box text.
        /// </summary>
        [DataMember(Name = "text")]
        public string InputText { get; set; }

        /// <summary>
        /// Gets or sets the start position of the selection.
        /// </summary>
        /// <value>
        /// The start position of the selection.
        /// </value>
        [DataMember(Name = "selectionStart")]
        public int SelectionStart { get; set; }

        /// <summary>
        /// Gets or sets the selection length.
        /// </summary>
        /// <value>
        /// The selection length.
        /// </value>
        [DataMember(Name = "selectionLength")]
        public int SelectionLength { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the page is adding a favorite.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the page is adding a favorite; otherwise, <c>false</c>, if renaming.
        /// </value>
        [DataMember(Name = "isAddingItem")]
        public bool IsAddingItem { get; set; }
    }

    /// <summary>
    /// Message for navigating to add/rename favorite pages.
    /// </summary>
    [DataContract(Name = "EditCollectionNavigationMessage")]
    public class EditCollectionNavigationMessage : EditControlPageNavigationMessage
    {
        /// <summary>
        /// Creates new instance of the object and copies current page state to it.
        /// </summary>
        /// <param name="isAddingCollection">if set to <c>true</c> a collection is being added.</param>
        /// <param name="collection">The edited collection.</param>
        public EditCollectionNavigationMessage(
            bool isAddingCollection = false, 
            Collection collection = null)
            : base(NavigationMessageType.EditCollection, isAddingCollection)
        {
            Collection = collection;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has favorites migration.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has favorites migration; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "isFavoriteMigrationRequired")]
        public bool IsFavoriteMigrationRequired { get; set; }

        /// <summary>
        /// Gets or sets the IsFail to say whether it has cause an exception.
        /// </summary>
        [DataMember(Name = "isFailed")]
        public bool IsFailed { get; set; }

        /// <summary>
        /// This holds the collection being edited. It is null when adding, unless a caller supplies
        /// one.
        /// </summary>
        [DataMember(Name = "collection")]
        public Collection Collection { get; set; }
    }

    /// <summary>
    /// Message for navigating to add/rename favorite pages.
    /// </summary>
    [DataContract(Name = "EditPlaceNavigationMessage")]
    public class EditPlaceNavigationMessage : EditControlPageNavigationMessage
    {
        /// <summary>
        /// Creates new instance of the object and copies current page state to it.
        /// </summary>
        public EditPlaceNavigationMessage(SearchResult result, bool isAddingFavorite)
            : base(NavigationMessageType.EditPlaceName, isAddingFavorite)
        {
            Result = result;
        }

        [DataMember(Name = "result")]
        public SearchResult Result { get; set; }

        /// <summary>
        /// This flag is not serialized, so it is lost whenever the message is saved and restored.
        /// </summary>
        [IgnoreDataMember]
        public bool IsSignInRequired { get; set; }
    }
}
