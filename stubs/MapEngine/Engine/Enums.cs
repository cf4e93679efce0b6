// Stand-in for the vendor map engine: its enumerations, with the values that the callers use.
using System;

namespace Nokia.CALTATO
{
    public enum ActionId
    {
        ACTION_UNDEFINED = 0,
        ACTION_NO_ACTION = 1,
        ACTION_END = 2,
        ACTION_STOPOVER = 3,
        ACTION_JUNCTION = 4,
        ACTION_ROUNDABOUT = 5,
        ACTION_UTURN = 6,
        ACTION_ENTER_HIGHWAY_FROM_RIGHT = 7,
        ACTION_ENTER_HIGHWAY_FROM_LEFT = 8,
        ACTION_ENTER_HIGHWAY = 9,
        ACTION_LEAVE_HIGHWAY = 10,
        ACTION_CHANGE_HIGHWAY = 11,
        ACTION_CONTINUE_HIGHWAY = 12,
        ACTION_FERRY = 13,
        ACTION_PASS_JUNCTION = 14,
        ACTION_HEAD_TO = 15,
        ACTION_PASS_STATION = 16,
        Arrive = 17,
        Enter = 18,
    }

    public enum Animation
    {
        None = 0,
        LINEAR = 1,
        Linear = 2,
        PanToTarget = 3,
        Parabolic = 4,
        Smart = 5,
        lerp = 6,
    }

    [Flags]
    public enum AudioEvents
    {
        AUDIO_NONE = 0,
        AUDIO_MANEUVER = 1,
        AUDIO_ROUTE = 2,
        AUDIO_GPS = 4,
        AUDIO_SPEED_LIMIT = 8,
        AUDIO_TRAFFIC = 16,
        AUDIO_SAFETY_SPOT = 32,
        None = 0,
        SpeedWarning = 8,
    }

    public enum AutoFocusParameters
    {
        Exposure = 0,
        WhiteBalance = 1,
    }

    public enum CameraType
    {
        UNDEFINED = 0,
        SPEED_CAMERA = 1,
        REDLIGHT_CAMERA = 2,
        SPEED_REDLIGHT_CAMERA = 3,
    }

    public enum CapStyle
    {
        CAP_BUTT = 0,
        CAP_ROUND = 1,
        CAP_SQUARE = 2,
    }

    public enum ConnectivityMode
    {
        Offline = 0,
        Online = 1,
        Hybrid = 2,
    }

    public enum CookieSupport
    {
        Allowed = 0,
        DoNotTrack = 1,
    }

    public enum CoordinateGenerator
    {
        Map = 0,
        Gps = 1,
        Sgps = 2,
    }

    public enum DebugLevel
    {
    }

    public enum DeviceOrientation
    {
    }

    public enum DiscoveryRequestType
    {
        Search = 0,
        Explore = 1,
        DiscoverHere = 2,
        DiscoverAround = 3,
    }

    public enum DiscoveryResultType
    {
        Unknown = 0,
        Place = 1,
        Discovery = 2,
    }

    public enum DrivingDirection
    {
        Forwards = 0,
    }

    public enum FinderError
    {
        NoError = 0,
        None = 0,
        RequestCanceled = -6998,
        NoResults = -6999,
        RequestFailedNoNetwork = -6997,
        RequestFailedNotAuthenticated = -6996,
    }

    public enum FinderRetryMode
    {
        Default = 0,
        OnSwitchOfflineMode = 1,
    }

    public enum FormOfWay
    {
        UNDEFINED = 0,
        MOTORWAY = 1,
        MULTI_CARRIAGEWAY = 2,
        SINGLE_CARRIAGEWAY = 3,
        ROUNDABOUT = 4,
        SPECIAL_TRAFFIC_FIGURE = 5,
        SLIPROAD = 6,
        PEDESTRIAN_ZONE = 7,
        PEDESTRIAN_WALKWAY = 8,
        SERVICE_ACCESS_PARKING = 9,
        SERVICE_ACCESS_OTHER = 10,
        SERVICE_ROAD = 11,
        ETA_PARKING_PLACE = 12,
        ETA_PARKING_BUILDING = 13,
        ETA_UNSTRUCTURED_TRAFFIC_SQUARE = 14,
        ROAD_FOR_AUTHORITIES = 15,
        MotorWay = 16,
        OneWay = 17,
    }

    public enum GenderType
    {
        Female = 0,
        Male = 1,
    }

    public enum GuidanceMode
    {
        MODE_NONE = 0,
        MODE_SIMULATION = 1,
        MODE_NAVIGATION = 2,
        MODE_TRACKING = 3,
        // Names the app uses for the values above.
        Assistance = MODE_NAVIGATION,
        AssistanceMode = MODE_TRACKING,
        GuidanceMode = MODE_NAVIGATION,
        None = 0,
        Simulation = MODE_SIMULATION,
        SimulationMode = MODE_SIMULATION,
        Tracking = MODE_TRACKING,
    }

    public enum GuidanceUpdateMode
    {
        GUIDANCE_NONE = 0,
        GUIDANCE_NO_MOVE = 1,
        GUIDANCE_POSITION = 2,
        GUIDANCE_POSITION_ANIMATION = 3,
        GUIDANCE_ROADVIEW = 4,
        ComputeManeuverImagePath = 5,
        None = 0,
        Off = 6,
    }

    public enum IconId
    {
        ICON_UNDEFINED = 0,
        ICON_GO_STRAIGHT = 1,
        ICON_UTURN_RIGHT = 2,
        ICON_UTURN_LEFT = 3,
        ICON_KEEP_RIGHT = 4,
        ICON_LIGHT_RIGHT = 5,
        ICON_QUITE_RIGHT = 6,
        ICON_HEAVY_RIGHT = 7,
        ICON_KEEP_MIDDLE = 8,
        ICON_KEEP_LEFT = 9,
        ICON_LIGHT_LEFT = 10,
        ICON_QUITE_LEFT = 11,
        ICON_HEAVY_LEFT = 12,
        ICON_ENTER_MOTORWAY_RIGHT_LANE = 13,
        ICON_ENTER_MOTORWAY_LEFT_LANE = 14,
        ICON_LEAVE_MOTORWAY_RIGHT_LANE = 15,
        ICON_LEAVE_MOTORWAY_LEFT_LANE = 16,
        ICON_MOTORWAY_KEEP_RIGHT = 17,
        ICON_MOTORWAY_KEEP_LEFT = 18,
        ICON_ROUNDABOUT_1 = 19,
        ICON_ROUNDABOUT_2 = 20,
        ICON_ROUNDABOUT_3 = 21,
        ICON_ROUNDABOUT_4 = 22,
        ICON_ROUNDABOUT_5 = 23,
        ICON_ROUNDABOUT_6 = 24,
        ICON_ROUNDABOUT_7 = 25,
        ICON_ROUNDABOUT_8 = 26,
        ICON_ROUNDABOUT_9 = 27,
        ICON_ROUNDABOUT_10 = 28,
        ICON_ROUNDABOUT_11 = 29,
        ICON_ROUNDABOUT_12 = 30,
        ICON_ROUNDABOUT_1_LH = 31,
        ICON_ROUNDABOUT_2_LH = 32,
        ICON_ROUNDABOUT_3_LH = 33,
        ICON_ROUNDABOUT_4_LH = 34,
        ICON_ROUNDABOUT_5_LH = 35,
        ICON_ROUNDABOUT_6_LH = 36,
        ICON_ROUNDABOUT_7_LH = 37,
        ICON_ROUNDABOUT_8_LH = 38,
        ICON_ROUNDABOUT_9_LH = 39,
        ICON_ROUNDABOUT_10_LH = 40,
        ICON_ROUNDABOUT_11_LH = 41,
        ICON_ROUNDABOUT_12_LH = 42,
        ICON_START = 43,
        ICON_END = 44,
        ICON_FERRY = 45,
        ICON_PASS_STATION = 46,
        ICON_HEAD_TO = 47,
        AirplaneFerry = 48,
        ApproachFinalDestination = 49,
        EndOfRoad = 50,
        EnginePassengerFerry = 51,
        ID_ARROW_FINISH = ICON_END,
        ID_ARROW_HEAD = 53,
        ID_ARROW_HIGHWAY_EXIT_LEFT = 54,
        ID_ARROW_HIGHWAY_EXIT_RIGHT = 55,
        ID_ARROW_KEEP_LEFT = 56,
        ID_ARROW_KEEP_RIGHT = 57,
        ID_ARROW_LEFT_1 = ICON_LIGHT_LEFT,
        ID_ARROW_LEFT_2 = 59,
        ID_ARROW_LEFT_3 = 60,
        ID_ARROW_LEFT_ROUNDABOUT_1 = 61,
        ID_ARROW_LEFT_ROUNDABOUT_10 = 62,
        ID_ARROW_LEFT_ROUNDABOUT_11 = 63,
        ID_ARROW_LEFT_ROUNDABOUT_12 = 64,
        ID_ARROW_LEFT_ROUNDABOUT_2 = 65,
        ID_ARROW_LEFT_ROUNDABOUT_3 = 66,
        ID_ARROW_LEFT_ROUNDABOUT_4 = 67,
        ID_ARROW_LEFT_ROUNDABOUT_5 = 68,
        ID_ARROW_LEFT_ROUNDABOUT_6 = 69,
        ID_ARROW_LEFT_ROUNDABOUT_7 = 70,
        ID_ARROW_LEFT_ROUNDABOUT_8 = 71,
        ID_ARROW_LEFT_ROUNDABOUT_9 = 72,
        ID_ARROW_LEFT_U_TURN = 73,
        ID_ARROW_MIDDLE = 74,
        ID_ARROW_RAMP_LEFT_1 = 75,
        ID_ARROW_RAMP_LEFT_2 = 76,
        ID_ARROW_RAMP_RIGHT_1 = 77,
        ID_ARROW_RAMP_RIGHT_2 = 78,
        ID_ARROW_RIGHT_1 = ICON_LIGHT_RIGHT,
        ID_ARROW_RIGHT_2 = 80,
        ID_ARROW_RIGHT_3 = 81,
        ID_ARROW_RIGHT_ROUNDABOUT_1 = 82,
        ID_ARROW_RIGHT_ROUNDABOUT_10 = 83,
        ID_ARROW_RIGHT_ROUNDABOUT_11 = 84,
        ID_ARROW_RIGHT_ROUNDABOUT_12 = 85,
        ID_ARROW_RIGHT_ROUNDABOUT_2 = 86,
        ID_ARROW_RIGHT_ROUNDABOUT_3 = 87,
        ID_ARROW_RIGHT_ROUNDABOUT_4 = 88,
        ID_ARROW_RIGHT_ROUNDABOUT_5 = 89,
        ID_ARROW_RIGHT_ROUNDABOUT_6 = 90,
        ID_ARROW_RIGHT_ROUNDABOUT_7 = 91,
        ID_ARROW_RIGHT_ROUNDABOUT_8 = 92,
        ID_ARROW_RIGHT_ROUNDABOUT_9 = 93,
        ID_ARROW_STRAIGHT = ICON_GO_STRAIGHT,
        ID_FERRY = 95,
        IcRouteStart = ICON_START,
        SwitchingRoads = 97,
        TurnHeavily = 98,
        TurnLighty = 99,
        TurnRight = 100,
        TurnSharply = 101,
    }

    public enum JointStyle
    {
        JOINT_BEVEL = 0,
        JOINT_MITER = 1,
        JOINT_ROUND = 2,
    }

    public enum LocationType
    {
        LT_POINT = 0,
        LT_ADDRESS = 1,
        LT_PLACE = 2,
    }

    public enum MapDetailLevel
    {
    }

    public enum MapGesture
    {
        DoubleFingerTap = 0,
        DoubleTap = 1,
        Drag = 2,
        GhostDrag = 3,
        HoldingTouch = 4,
        Keyboard = 5,
        Pan = 6,
        Pinch = 7,
        Tap = 8,
        TwoFingerTap = 9,
        Wheel = 10,
    }

    public enum MapGestureBehavior
    {
        None = 0,
        Default = 1,
        Disabled = 2,
        Zoom = 3,
    }

    public enum MapMatcherMode
    {
        LineMatcher_20Hz = 0,
    }

    public enum MapObjectType
    {
        UNKNOWN = 0,
        ICON = 1,
        WATERMARK = 2,
        ROUTE = 3,
        POLYLINE = 4,
        POLYGON = 5,
        SAFETYSPOT = 6,
        TRAFFIC_EVENT = 7,
        TRANSIT_ACCESS = 8,
        TRANSIT_LINE = 9,
        TRANSIT_STOP = 10,
        MAP_OBJECT_GROUP = 11,
        LAYER = 12,
        PANORAMA_ICON = 13,
        PANORAMA_BILLBOARD = 14,
        PANORAMA_BUILDING = 15,
        PANORAMA_LINK = 16,
        PANORAMA_ROUTE = 17,
        PANORAMA_TERRAIN = 18,
        PlaceMarker = 19,
        TrafficEvent = 20,
    }

    public enum MapScheme
    {
        DarkNight = 0,
        Day = 1,
        EcoNight = 2,
        NormalDay = 3,
        NormalNight = 4,
        Satellite = 5,
        SatelliteDay = 6,
        SatelliteDayTransit = 7,
        TrafficDay = 8,
    }

    public enum MapTrafficLayer
    {
        Flow = 0,
        Incidents = 1,
        OnRoute = 2,
    }

    public enum MediaCollectionType
    {
        Unknown = 0,
        Editorials = 1,
        Images = 2,
        Reviews = 3,
        MediaCollectionTypeEditorial = 4,
        MediaCollectionTypeImage = 5,
        MediaCollectionTypeReview = 6,
    }

    public enum MobilityMode
    {
        Unknown = 0,
        None = 1,
        Walk = 2,
        Drive = 3,
    }

    public enum MyRouteError
    {
        NoError = 0,
        None = 0,
        Success = 0,
        Cancelled = 1,
        NetworkError = 2,
        NoRoute = 3,
        RouteSamePoint = 4,
        RouteTooCloseToCurrentPos = 5,
        RouteTooLong = 6,
        UnknownError = 7,
        WorkerSyncError = 8,
    }

    public enum NetworkType
    {
        NETWORK_CELLULAR = 0,
        NETWORK_OFFLINE = 1,
        NETWORK_WIFI = 2,
    }

    public enum PixelFormat
    {
        YCbCr_420SP = 0,
    }

    public enum PlaceSearchType
    {
        User = 0,
    }

    public enum Plural
    {
        PLURAL_NONE = 0,
        PLURAL_MANEUVER = 1,
        PLURAL_CONNECTOR = 2,
        PLURAL_INDETERMINATE = 3,
    }

    public enum PoiCategory
    {
        BANK_MONEY_MACHINE_ATM = 0,
        CAR_DEALER_GARAGE = 1,
        CAR_RENTAL = 2,
        CAR_REPAIR_SERVICE = 3,
        HOTEL = 4,
        MEDICAL_SERVICE = 5,
        PARKING_AREA = 6,
        PARKING_GARAGE = 7,
        PARKING_GARAGE_LOT = 8,
        PETROL_STATIONS = 9,
        POLICE = 10,
        POST_OFFICE = 11,
        PUBLIC_RESTROOM = 12,
    }

    public enum PositioningStatus
    {
        Denied = 0,
        Disabled = 1,
        DisabledSystemWide = 2,
        Error = 3,
        Initializing = 4,
        InvalidData = 5,
        NoConnection = 6,
        NoFix = 7,
        NotAvailable = 8,
        NotValid = 9,
        Ok = 10,
        Ready = 11,
        Searching = 12,
        Unknown = 13,
        Valid = 14,
    }

    public enum RasterTileType
    {
        Base = 0,
        Overlay = 1,
        TRANSIT = 2,
        Traffic = 3,
    }

    public enum RenderMode
    {
        Software = 0,
        Hardware = 1,
        Refreshed = 2,
    }

    public enum RequestState
    {
        DONE = 0,
        DONE_EMPTY = 1,
        ERROR = 2,
        StateDecoding = 3,
        StateError = 4,
        StateInitializing = 5,
        StateReady = 6,
        StateRequestingResp = 7,
    }

    /// <summary>The finder errors of failed online requests, under the names the callers compare with.</summary>
    public static class ResultError
    {
        public const FinderError RequestFailedNoNetwork = FinderError.RequestFailedNoNetwork;
        public const FinderError RequestFailedNotAuthenticated = FinderError.RequestFailedNotAuthenticated;
    }

    public enum ResultStatusCode
    {
        Ok = 0,
        Created = 1,
        Accepted = 2,
        NoContent = 3,
        Cancelled = 4,
        Busy = 5,
        OutOfMemory = 6,
        GeneralError = 7,
        NotFound = 8,
        NotInitialized = 9,
        Incomplete = 10,
        NetworkRequired = 11,
        InvalidParameters = 12,
        InvalidState = 13,
        ServerConnectionError = 14,
        BadLocation = 15,
        IndexFailure = 16,
        ServerInternalError = 17,
        ServiceUnavailable = 18,
        MovedPermanently = 19,
        BadRequest = 20,
        Unauthorized = 21,
        Forbidded = 22,
        NotAcceptable = 23,
        ResourceGone = 24,
        Timeout = 25,
    }

    public enum RoadElementAttribute
    {
        DIR_NO_CARS = 0,
        UNDEFINED = 0,
        DIR_FORWARD = 1,
        DIR_BACKWARD = 2,
        DIR_BOTH = 3,
        DIRT_ROAD = 256,
        USAGE_FEE_REQUIRED = 512,
        CARPOOL = 1024,
        URBAN = 2048,
        TOLLROAD = 4096,
        NO_THROUGH_TRAFFIC = 8192,
        TUNNEL = 16384,
        EXPLICATION = 32768,
        SLIPROAD = 262144,
        UNDER_CONSTRUCTION = 1048576,
        HAS_LANE_DIR = 2097152,
        HAS_LANE_EXIT = 4194304,
        FERRY = 8388608,
        RAIL_FERRY = 16777216,
        Tunnel = 16777217,
    }

    public enum RouteElementType
    {
        ELEMENT_PUBLIC_TRANSPORT = 0,
        ELEMENT_ROAD = 1,
    }

    public enum RouterError
    {
        Unknown = -9995,
        ServerConnectionError = -9990,
        GraphDisconnected = -9000,
        GraphDisconnectedCheckOptions = -8999,
        NoStartPoint = -8998,
        NoEndPoint = -8997,
        NoEndPointCheckOptions = -8996,
        CannotDoPedestrian = -8995,
        RouteViolatesOptions = -8994,
        RouteCorrupted = -8993,
        RouteNotReady = -8992,
        RouteNotReadyFailedLocally = -8991,
        RoutingCancelled = -8990,
        ErrorNone = 0,
        ConstraintsBalance = 1,
        InternalProblem = 2,
        InternetConnection = 3,
        InvalidDestination = 4,
        InvalidStartPoint = 5,
        NoRouteFound = 6,
        None = 0,
        TransportNotAvailable = 7,
        UnfavoritableConstraints = 8,
    }

    public enum SearchType
    {
        Automatic = 0,
        Offline = 1,
        OfflineLocal = 2,
        Online = 3,
        OnlineRemoteWithReverseGeocoding = 4,
    }

    public enum TRouteMode
    {
        EModeCar = 0,
        EModePedestrian = 1,
        EModePedestrianWithTransit = 2,
        EModeTrack = 3,
        EFastest = 4,
    }

    public enum TRouteType
    {
        ETypeFastest = 0,
        ETypeShortest = 1,
        ETypeEconomic = 2,
        // Names the app uses for the values above.
        Economic = ETypeEconomic,
        Fast = ETypeFastest,
        Short = ETypeShortest,
        TR_ECONOMIC = ETypeEconomic,
        TR_FASTEST = ETypeFastest,
        TR_SHORTEST = ETypeShortest,
        TrEconomic = ETypeEconomic,
        TrFastest = ETypeFastest,
        TrShortest = ETypeShortest,
        TRouteFastest = ETypeFastest,
        TRouteOptimized = ETypeEconomic,
        TRouteShortest = ETypeShortest,
    }

    public enum TextFormat
    {
        Html = 0,
        Plain = 1,
    }

    public enum TrafficLevel
    {
        Low,
        High,
    }

    public enum TrackOrder
    {
        Alternative1 = 0,
        Alternative2 = 1,
        Primary = 2,
        Show = 3,
        TopMost = 4,
        UnChanged = 5,
    }

    public enum TrafficDir
    {
        TRAFFIC_DIR_LEFT = 0,
        TRAFFIC_DIR_RIGHT = 1,
    }

    public enum TransitLayerMode
    {
    }

    [Flags]
    public enum TransitLineAttribute
    {
        ATTRIBUTE_UNKNOWN = 0,
        ATTRIBUTE_EXPRESS = 1,
        ATTRIBUTE_ACCESSIBLE_TO_DISABLED = 2,
        ATTRIBUTE_LUGGAGE_RACKS = 4,
        ATTRIBUTE_ONBOARD_TOILETS = 8,
        ATTRIBUTE_ONBOARD_FOOD = 16,
        ATTRIBUTE_SMOKING_ALLOWED = 32,
        ATTRIBUTE_SLEEPING_CARS = 64,
    }

    public enum TransitOption
    {
        TRANSIT_ONLY_SLEEPER = 0,
        TRANSIT_ONLY_BARRIER_FREE = 1,
        TRANSIT_UNLIMITED_CHANGES = 2,
    }

    [Flags]
    public enum TransitRouteElementAttribute
    {
        ATTRIBUTE_NONE = 0,
        ATTRIBUTE_BARRIER_FREE = 1,
    }

    public enum TransitRouteElementLineStyle
    {
        LINE_STYLE_SOLID = 0,
        LINE_STYLE_DOTTED = 1,
        LINE_STYLE_DASHED = 2,
        LINE_STYLE_UNDEFINED = 3,
    }

    public enum TransitRouteStopAttribute
    {
        ELEVATOR = 1,
        ESCALATOR = 2,
        STAIRS = 4,
    }

    [Flags]
    public enum TransitStopAttribute
    {
        ATTRIBUTE_UNKNOWN = 0,
        ATTRIBUTE_CONNECTED_STOP = 1,
        ATTRIBUTE_INTER_STOPS_TRANSFER = 2,
        ATTRIBUTE_TERMINATING_STOP = 4,
        ATTRIBUTE_DEPARTING_STOP = 8,
        ATTRIBUTE_PAY_CAR_PARKING = 16,
        ATTRIBUTE_FREE_CAR_PARKING = 32,
        ATTRIBUTE_BICYCLE_PARKING = 64,
        ATTRIBUTE_SMOKING_ALLOWED = 128,
        ATTRIBUTE_TOILETS = 256,
        ATTRIBUTE_WIRELESS_INTERNET = 512,
        ATTRIBUTE_CELLULAR_SERVICE = 1024,
        ATTRIBUTE_TICKET_MACHINES = 2048,
        ATTRIBUTE_OUTDOOR = 4096,
        ATTRIBUTE_LUGGAGE_LOCKERS = 4096,
        ATTRIBUTE_LUGGAGE_CHECKS = 8192,
        ATTRIBUTE_COVERED = 8192,
        ATTRIBUTE_ATTENDANT_BOOTH = 16384,
        ATTRIBUTE_PEDESTRIAN_RAMPS = 16384,
        ATTRIBUTE_ELEVATORS = 32768,
        ATTRIBUTE_SHOPS = 32768,
        ATTRIBUTE_ESCALATORS = 65536,
        ATTRIBUTE_STAIRS = 131072,
    }

    [Flags]
    public enum TransitStopParkingSize
    {
        PARKING_SIZE_UNKNOWN = 0,
        PARKING_SIZE_5_OR_LESS = 1,
        PARKING_SIZE_10_OR_LESS = 2,
        PARKING_SIZE_50_OR_LESS = 3,
        PARKING_SIZE_200_OR_LESS = 4,
        PARKING_SIZE_MORE_THAN_200 = 5,
    }

    [Flags]
    public enum TransitType
    {
        TRANSIT_TYPE_UNKNOWN = 0,
        TRANSIT_TYPE_BUS_PUBLIC = 1,
        TRANSIT_TYPE_BUS_TOURISTIC = 2,
        TRANSIT_TYPE_BUS_INTERCITY = 4,
        TRANSIT_TYPE_BUS_EXPRESS = 8,
        TRANSIT_TYPE_RAIL_METRO = 16,
        TRANSIT_TYPE_RAIL_LIGHT = 32,
        TRANSIT_TYPE_RAIL_REGIONAL = 64,
        TRANSIT_TYPE_TRAIN_REGIONAL = 128,
        TRANSIT_TYPE_TRAIN_INTERCITY = 256,
        TRANSIT_TYPE_TRAIN_HIGH_SPEED = 512,
        TRANSIT_TYPE_MONORAIL = 1024,
        TRANSIT_TYPE_AERIAL = 2048,
        TRANSIT_TYPE_INCLINED = 4096,
        TRANSIT_TYPE_WATER = 8192,
        TRANSIT_TYPE_AIRLINE = 16384,
    }

    public enum TurnId
    {
        TURN_UNDEFINED = 0,
        TURN_NO_TURN = 1,
        TURN_KEEP_MIDDLE = 2,
        TURN_KEEP_RIGHT = 3,
        TURN_LIGHT_RIGHT = 4,
        TURN_QUITE_RIGHT = 5,
        TURN_HEAVY_RIGHT = 6,
        TURN_KEEP_LEFT = 7,
        TURN_LIGHT_LEFT = 8,
        TURN_QUITE_LEFT = 9,
        TURN_HEAVY_LEFT = 10,
        TURN_RETURN = 11,
        TURN_ROUNDABOUT_1 = 12,
        TURN_ROUNDABOUT_2 = 13,
        TURN_ROUNDABOUT_3 = 14,
        TURN_ROUNDABOUT_4 = 15,
        TURN_ROUNDABOUT_5 = 16,
        TURN_ROUNDABOUT_6 = 17,
        TURN_ROUNDABOUT_7 = 18,
        TURN_ROUNDABOUT_8 = 19,
        TURN_ROUNDABOUT_9 = 20,
        TURN_ROUNDABOUT_10 = 21,
        TURN_ROUNDABOUT_11 = 22,
        TURN_ROUNDABOUT_12 = 23,
    }

    public enum UnitSystem
    {
        METRIC = 0,
        IMPERIAL = 1,
        IMPERIAL_US = 2,
        Feet = 3,
        Imperial = 4,
        ImperialUK = 5,
        ImperialUS = 6,
        Kilometers = 7,
        Metric = 8,
        None = 0,
        USCustomary = 9,
        Yards = 10,
    }

    public enum UpdateStatus
    {
        Unknown = 0,
        NotReady = 1,
        ConnectionError = 2,
        NotAvailable = 3,
        DownloadAvailable = 4,
        DownloadSuccessful = 5,
        InstallationAvailable = 6,
        InstallationSuccessful = 7,
        InstallationFailed = 8,
    }

    public enum ViewType
    {
        Mercator = 0,
        Equirectangular = 1,
        Globe = 2,
        FromPositionAndZoomLevel = 3,
    }

    public enum ViolatedOptions
    {
        VIOLATED_OPTION_ALLOW_HIGHWAYS = 1,
        VIOLATED_OPTION_ALLOW_TOLLROADS = 2,
        VIOLATED_OPTION_ALLOW_FERRIES = 4,
        VIOLATED_OPTION_ALLOW_TUNNELS = 8,
        VIOLATED_OPTION_ALLOW_DIRTROADS = 16,
        VIOLATED_OPTION_ALLOW_RAILFERRIES = 32,
        VIOLATED_OPTION_ALLOW_PARKS = 64,
        VIOLATED_OPTION_BLOCKED_ROADS = 128,
        VIOLATED_OPTION_START_DIRECTION = 256,
        DriveBans = 257,
        None = 0,
    }

    public enum VoiceList_EngineState
    {
        Downloading = 0,
        Installing = 1,
        Process = 2,
        UPDATING = 3,
        VL_EN_IDLE = 4,
        VL_EN_INSTALLING = 5,
    }

    public enum VoiceList_Error
    {
        None = 0,
        VL_NO_ERROR = 0,
        VL_ERROR_NOT_FOUND = 1,
    }

    public enum VoiceList_InstallationEvent
    {
        Finished = 0,
        InstallationCompleted = Finished,
        InstallationStarted = 1,
        Installing = InstallationStarted,
        VL_INSTALLATION_EVENT_FINISHED = Finished,
        VL_INSTALLATION_EVENT_PHRASESINSTALLING = InstallationStarted,
    }

    public enum VoiceState
    {
        UPDATABLE = 0,
        Updated = 1,
        NOT_INSTALLED = 2,
        INSTALLED = 3,
    }

}
