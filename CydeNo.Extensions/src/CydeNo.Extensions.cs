/*
 * Wraps objects from the library aliased as NMA behind "Managed" types and extension methods, and
 * declares Managed enums that carry that library's numeric codes. ManagedUpdateManager forwards
 * each call to one wrapped NMA::UpdateManager. It also re-raises that manager's StatusChanged
 * events with itself as sender and the arguments wrapped in ManagedStatusEventArgs. MapExtensions
 * copies coordinates and rectangles field by field between the NMA types and the
 * System.Device.Location and map control types. It also reads map version, language and codes from
 * the current runtime on every call. Several enums add alias names that share a number with an
 * earlier member, and some wrappers cast these enums to and from plain numbers.
 */
using NMA = Nokia.CALTATO;
using System;
using System.Device.Location;
using Microsoft.Phone.Maps.Controls;
using String = System.String;

namespace CydeNo.Extensions
{
	/// <summary>
	/// Holds no state beyond the wrapped manager and the handler list. Every operation goes
	/// straight through with no checks, so any required order of calls is whatever the wrapped
	/// manager enforces.
	/// </summary>
	public class ManagedUpdateManager
	{
		/// <summary>
		/// Assigned once in the constructor and read by every member, so the wrapper and the
		/// wrapped manager stay paired for the wrapper's whole life.
		/// </summary>
		private readonly NMA::UpdateManager updateManager;
		
		/// <summary>
		/// Starts as an empty delegate so OnStatusChanged can invoke it without a null check.
		/// Removing every subscriber leaves the empty delegate, never null.
		/// </summary>
		private EventHandler<ManagedStatusEventArgs> _StatusChanged = delegate {};
		
		/// <summary>
		/// Internal, so only code in this assembly can pair a wrapper with a native manager. A null
		/// argument throws NullReferenceException at the subscription line.
		/// </summary>
		internal ManagedUpdateManager(NMA::UpdateManager updateManager)
		{
			this.updateManager = updateManager;
			// The wrapped manager's event now references this wrapper, and nothing shown
			// unsubscribes. The wrapper therefore stays reachable for as long as the wrapped
			// manager is.
			updateManager.StatusChanged += OnStatusChanged;
		}
		
		/// <summary>
		/// Handlers attach to the private delegate rather than to the wrapped manager, so each one
		/// receives this wrapper, not the native object, as its sender.
		/// </summary>
		public event EventHandler<ManagedStatusEventArgs> StatusChanged
		{
			add
			{
				_StatusChanged += value;
			}
			remove
			{
				_StatusChanged -= value;
			}
		}
		
		public ManagedUpdateStatus Status
		{
			get
			{
				// The cast is by number, so the result is meaningful only where the native status
				// and ManagedUpdateStatus use the same numbering. An enum cast never fails, so an
				// unmatched number comes back as an unnamed value.
				return (ManagedUpdateStatus)updateManager.Status;
			}
		}
		
		public void AbortOperation()
		{
			updateManager.AbortOperation();
		}
		
		/// <summary>
		/// All three arguments go to the wrapped manager unchanged. Nothing here checks the path or
		/// the header text.
		/// </summary>
		public void AddFileToPreinstall(string filePath, string lastModifiedHttpHeader, bool isIconContainer)
		{
			updateManager.AddFileToPreinstall(filePath, lastModifiedHttpHeader, isIconContainer);
		}
		
		public void AddMappingsPackage(string value)
		{
			updateManager.AddMappingsPackage(value);
		}
		
		public void AddTheme(string value)
		{
			updateManager.AddTheme(value);
		}
		
		public void CheckForUpdates()
		{
			updateManager.CheckForUpdates();
		}
		
		public void DownloadUpdates()
		{
			updateManager.DownloadUpdates();
		}
		
		public void InstallFtu()
		{
			updateManager.InstallFtu();
		}
		
		public void InstallUpdates()
		{
			updateManager.InstallUpdates();
		}
		
		/// <summary>
		/// Runs on the wrapped manager's event. The native sender is dropped and replaced by this,
		/// and each event gets a fresh ManagedStatusEventArgs around the native args.
		/// </summary>
		protected void OnStatusChanged(NMA::UpdateManager sender, NMA::StatusEventArgs args)
		{
			_StatusChanged(this, new ManagedStatusEventArgs(args));
		}
	}
	
	/// <summary>
	/// Keeps only a reference to the native arguments, and every property reads through to them at
	/// the time it is called.
	/// </summary>
	public class ManagedViewImageProviderEventArgs : EventArgs
	{
		private readonly NMA::IViewImageProviderArgs args;
		
		internal ManagedViewImageProviderEventArgs(NMA::IViewImageProviderArgs args)
		{
			this.args = args;
		}
		
		public int CreationTime
		{
			get
			{
				// Narrowed to int with an explicit cast.
				return (int)args.CreationTime;
			}
		}
		
		public bool IsComplete
		{
			get
			{
				return args.IsComplete;
			}
		}
		
		public ManagedIcon MapImage
		{
			get
			{
				// Each read builds a new ManagedIcon around the current MapImage, so two reads
				// give two distinct wrapper objects.
				return new ManagedIcon(args.MapImage);
			}
		}
	}
	
	public static class MapExtensions
	{
		/// <summary>
		/// Unwraps the icon and hands it to the media helper. Called on a null ManagedIcon, it
		/// throws NullReferenceException at icon.Icon, because extension methods accept a null
		/// receiver.
		/// </summary>
		public static System.Windows.Media.Imaging.WriteableBitmap ToBitmap(this ManagedIcon icon)
		{
			return global::CydeNo.OneWorld.MediaManipulationHelper.ConvertNmaaIcon(icon.Icon);
		}
		
		public static ManagedMapExtension GetExtension(this global::CydeNo.OneWorld.MapControl map)
		{
			// Allocates a new wrapper on every call, so callers that need one shared instance must
			// keep the result.
			return new ManagedMapExtension(map);
		}
		
		public static ManagedMapIcon GetManagedMapIcon(this global::CydeNo.OneWorld.MapObjectCollection collection, global::CydeNo.OneWorld.IMapObject mapObject)
		{
			// The collection looks up the native user object that stands for the given map object.
			NMA::IMapUserObject icon = collection.GetMapIcon(mapObject);
			// When the native object is not an NMA::IMapIcon, the as cast gives null, and the
			// wrapper is built around null.
			return new ManagedMapIcon(icon as NMA::IMapIcon);
		}
		
		public static global::CydeNo.OneWorld.IMapObject GetManagedMapObjectData(this global::CydeNo.OneWorld.MapObjectCollection collection, ManagedMapIcon mapIcon)
		{
			// The reverse of GetManagedMapIcon: it unwraps the native icon and asks the collection
			// for the map object stored against it.
			return collection.GetMapObjectData(mapIcon.Icon);
		}
		
		public static ManagedRasterTileSource GetVenueTileSource(object venueCoreLayer)
		{
			// The parameter is typed object, so both a null argument and any other type fall
			// through the as cast to null.
			var venueLayer = venueCoreLayer as global::CydeNo.OneWorld.Venue.Controls.VenueCoreLayer;
			if (venueLayer == null)
			{
				// Callers get null, not an exception, for an unusable layer.
				return null;
			}
			
			return new ManagedRasterTileSource(venueLayer.TileSource);
		}
		
		public static void EnableExtraFeatures(ManagedCoreMapProvider mapProvider)
		{
		}
		
		public static GeoCoordinate ToDeviceGeoCoordinate(this NMA::IGeoCoordinates geoCoordinate)
		{
			// Copies each field one to one. Altitude first passes through MapMathHelper.Cut,
			// bounded by the full double range.
			return new GeoCoordinate
			{
				Altitude = global::CydeNo.OneWorld.MapMathHelper.Cut<double>(geoCoordinate.Altitude, double.MinValue, double.MaxValue),
				Course = geoCoordinate.Course,
				HorizontalAccuracy = geoCoordinate.HorizontalAccuracy,
				Latitude = geoCoordinate.Latitude,
				Longitude = geoCoordinate.Longitude,
				Speed = geoCoordinate.Speed,
				VerticalAccuracy = geoCoordinate.VerticalAccuracy
			};
		}
		
		public static NMA::GeoCoordinates ToNmaaGeoCoordinate(this GeoCoordinate geoCoordinate)
		{
			// Latitude and Longitude go through the constructor, and the remaining fields are set
			// afterwards, one property at a time.
			var geoCoordinates = new NMA::GeoCoordinates(geoCoordinate.Latitude, geoCoordinate.Longitude);
			geoCoordinates.Altitude = geoCoordinate.Altitude;
			geoCoordinates.Course = geoCoordinate.Course;
			geoCoordinates.HorizontalAccuracy = geoCoordinate.HorizontalAccuracy;
			// IsUnknown is copied here as well, so an unknown device coordinate keeps that mark in
			// the native object.
			geoCoordinates.IsUnknown = geoCoordinate.IsUnknown;
			geoCoordinates.Speed = geoCoordinate.Speed;
			geoCoordinates.VerticalAccuracy = geoCoordinate.VerticalAccuracy;
			return geoCoordinates;
		}
		
		public static LocationRectangle ToDeviceLocationRectangle(this NMA::IGeoRect geoRect)
		{
			// The LocationRectangle constructor takes north, west, south, east in that order. The
			// arguments here must keep that order, or the box would be transposed.
			return new LocationRectangle(geoRect.North, geoRect.West, geoRect.South, geoRect.East);
		}
		
		public static NMA::GeoRect ToNmaaGeoRect(this LocationRectangle locationRectangle)
		{
			// Each edge is set by name, so the order of these assignments does not matter.
			var geoRect = new NMA::GeoRect();
			geoRect.North = locationRectangle.North;
			geoRect.East = locationRectangle.East;
			geoRect.South = locationRectangle.South;
			geoRect.West = locationRectangle.West;
			return geoRect;
		}
		
		/// <summary>
		/// Returns object, so callers must cast the result to the LocalFile type to use it.
		/// </summary>
		public static object CreateLocalFile(ManagedIconInfo iconInfo)
		{
			return new global::CydeNo.OneWorld.ImageService.LocalFile(iconInfo.Info);
		}
		
		public static String GetMapVersion()
		{
			// Each runtime getter reads NmaaRuntime.Current.Runtime afresh on every call, so the
			// values reflect whichever runtime is current at that moment; nothing is cached.
			var runtime = global::CydeNo.OneWorld.NmaaRuntime.Current.Runtime;
			return runtime.MapVersion;
		}
		
		public static String GetMapLanguage()
		{
			var runtime = global::CydeNo.OneWorld.NmaaRuntime.Current.Runtime;
			return runtime.Configuration.Language;
		}
		
		public static int GetMcc()
		{
			var runtime = global::CydeNo.OneWorld.NmaaRuntime.Current.Runtime;
			// Returns the Configuration's ImsiMcc as is; GetMnc below reads ImsiMnc the same way.
			return runtime.Configuration.ImsiMcc;
		}
		
		public static int GetMnc()
		{
			var runtime = global::CydeNo.OneWorld.NmaaRuntime.Current.Runtime;
			return runtime.Configuration.ImsiMnc;
		}
	}
	
	public static class RegistryExtensions
	{
		public static String GetLastSuccessfulFeedbackTime(String projectId)
		{
			// Passes the project id straight to the registry utility and returns its string
			// unchanged.
			return global::NokiaRegistryUtils.Registry.GetLastSuccessfulFeedbackTime(projectId);
		}
		
		public static int GetRegionUnits(this global::CydeNo.OneWorld.IMapSettings enablerSettings)
		{
			// Returns the settings' RegionUnits as a plain number. SetRegionUnits takes the same
			// kind of number back.
			return (int)enablerSettings.RegionUnits;
		}
		
		public static void SetRegionUnits(object enablerSettings, int value)
		{
			// Only BasicMapSettings can be written. A null argument or any other settings type is
			// ignored silently, with no exception.
			var settings = enablerSettings as global::CydeNo.OneWorld.BasicMapSettings;
			if (settings != null)
			{
				// The int is cast to UnitSystem by number without range checks, so it must use
				// that enum's numbering.
				settings.SetRegionUnits((global::NokiaRegistryUtils.UnitSystem)value, null);
			}
		}
	}
	
	/// <summary>
	/// Aliases share numbers, so Arrive and Arrival are the same value 2. A switch cannot list both
	/// as cases, and ToString of 2 returns only one of the names. Transit, PtEnd, JourneyInProgress
	/// and ArriveWithDirection add new values 17 to 20.
	/// </summary>
	public enum ManagedActionId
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
		// Names the app uses for the values above.
		Departure = ACTION_HEAD_TO,
		Drive = ACTION_NO_ACTION,
		Maneuver = ACTION_JUNCTION,
		Station = ACTION_PASS_STATION,
		Arrive = ACTION_END,
		Arrival = ACTION_END,
		Transit = 17,
		PTRide = Transit,
		PtEnd = 18,
		JourneyInProgress = 19,
		ArriveWithDirection = 20,
	}
	
	/// <summary>
	/// Members are single bits and can be combined. For example, AUDIO_MANEUVER | AUDIO_GPS gives
	/// 5; test a bit with &amp; or HasFlag.
	/// </summary>
	[Flags]
	public enum ManagedAudioEvents
	{
		AUDIO_NONE = 0,
		AUDIO_MANEUVER = 1,
		AUDIO_ROUTE = 2,
		AUDIO_GPS = 4,
		AUDIO_SPEED_LIMIT = 8,
		AUDIO_TRAFFIC = 16,
		AUDIO_SAFETY_SPOT = 32,
	}
	
	public enum ManagedCameraType
	{
		UNDEFINED = 0,
		SPEED_CAMERA = 1,
		REDLIGHT_CAMERA = 2,
		SPEED_REDLIGHT_CAMERA = 3,
	}
	
	public enum ManagedConnectivityMode
	{
		Offline = 0,
		Online = 1,
		Hybrid = 2,
		// Names the app uses for the values above.
		CacheOnly = Hybrid,
	}
	
	public enum ManagedCookieSupport
	{
		Allowed = 0,
		DoNotTrack = 1,
		// Names the app uses for the values above.
		Enabled = Allowed,
		Disabled = DoNotTrack,
	}
	
	/// <summary>
	/// Several aliases map to one number, so Unknown equals Map, and both GPS and Sensor equal Gps,
	/// which is 1.
	/// </summary>
	public enum ManagedCoordinateGenerator
	{
		Map = 0,
		Gps = 1,
		Sgps = 2,
		// Names the app uses for the values above.
		Unknown = Map,
		GPS = Gps,
		Sensor = Gps,
		Mixed = Sgps,
	}
	
	public enum ManagedDiscoveryRequestType
	{
		Search = 0,
		Explore = 1,
		DiscoverHere = 2,
		DiscoverAround = 3,
		// Names the app uses for the values above.
		DiscoveryClassicExplore = DiscoverAround,
	}
	
	public enum ManagedDiscoveryResultType
	{
		Unknown = 0,
		Place = 1,
		Discovery = 2,
	}
	
	public enum ManagedFormOfWay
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
	}
	
	public enum ManagedGuidanceMode
	{
		MODE_NONE = 0,
		MODE_SIMULATION = 1,
		MODE_NAVIGATION = 2,
		MODE_TRACKING = 3,
		// Names the app uses for the values above.
		Normal = MODE_NAVIGATION,
	}
	
	public enum ManagedGuidanceUpdateMode
	{
		GUIDANCE_NONE = 0,
		GUIDANCE_NO_MOVE = 1,
		GUIDANCE_POSITION = 2,
		GUIDANCE_POSITION_ANIMATION = 3,
		GUIDANCE_ROADVIEW = 4,
		// Names the app uses for the values above.
		Off = GUIDANCE_NONE,
		Part = GUIDANCE_POSITION,
	}
	
	/// <summary>
	/// Roundabout exit n maps to 18+n for ICON_ROUNDABOUT_n and to 30+n for the _LH forms. For exit
	/// 3, that gives 21, also named ReverseClockwise_3, and 33, also named Clockwise_3.
	/// </summary>
	public enum ManagedIconId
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
		// Names the app uses for the values above.
		Unknown = ICON_UNDEFINED,
		Ahead = ICON_GO_STRAIGHT,
		UTurnRight = ICON_UTURN_RIGHT,
		UTurnLeft = ICON_UTURN_LEFT,
		TurnKeepRight = ICON_KEEP_RIGHT,
		TurnSlightRight = ICON_LIGHT_RIGHT,
		TurnRight = ICON_QUITE_RIGHT,
		TurnSharpRight = ICON_HEAVY_RIGHT,
		TurnKeepMiddle = ICON_KEEP_MIDDLE,
		TurnKeepLeft = ICON_KEEP_LEFT,
		TurnSlightLeft = ICON_LIGHT_LEFT,
		TurnLeft = ICON_QUITE_LEFT,
		TurnSharpLeft = ICON_HEAVY_LEFT,
		EnterMotorwayFromRight = ICON_ENTER_MOTORWAY_RIGHT_LANE,
		EnterMotorwayFromLeft = ICON_ENTER_MOTORWAY_LEFT_LANE,
		LeaveMotorwayToRight = ICON_LEAVE_MOTORWAY_RIGHT_LANE,
		LeaveMotorwayToLeft = ICON_LEAVE_MOTORWAY_LEFT_LANE,
		MotorwayKeepRight = ICON_MOTORWAY_KEEP_RIGHT,
		MotorwayKeepLeft = ICON_MOTORWAY_KEEP_LEFT,
		ReverseClockwise_1 = ICON_ROUNDABOUT_1,
		ReverseClockwise_2 = ICON_ROUNDABOUT_2,
		ReverseClockwise_3 = ICON_ROUNDABOUT_3,
		ReverseClockwise_4 = ICON_ROUNDABOUT_4,
		ReverseClockwise_5 = ICON_ROUNDABOUT_5,
		ReverseClockwise_6 = ICON_ROUNDABOUT_6,
		ReverseClockwise_7 = ICON_ROUNDABOUT_7,
		ReverseClockwise_8 = ICON_ROUNDABOUT_8,
		ReverseClockwise_9 = ICON_ROUNDABOUT_9,
		ReverseClockwise_10 = ICON_ROUNDABOUT_10,
		ReverseClockwise_11 = ICON_ROUNDABOUT_11,
		ReverseClockwise_12 = ICON_ROUNDABOUT_12,
		Clockwise_1 = ICON_ROUNDABOUT_1_LH,
		Clockwise_2 = ICON_ROUNDABOUT_2_LH,
		Clockwise_3 = ICON_ROUNDABOUT_3_LH,
		Clockwise_4 = ICON_ROUNDABOUT_4_LH,
		Clockwise_5 = ICON_ROUNDABOUT_5_LH,
		Clockwise_6 = ICON_ROUNDABOUT_6_LH,
		Clockwise_7 = ICON_ROUNDABOUT_7_LH,
		Clockwise_8 = ICON_ROUNDABOUT_8_LH,
		Clockwise_9 = ICON_ROUNDABOUT_9_LH,
		Clockwise_10 = ICON_ROUNDABOUT_10_LH,
		Clockwise_11 = ICON_ROUNDABOUT_11_LH,
		Clockwise_12 = ICON_ROUNDABOUT_12_LH,
		Start = ICON_START,
		End = ICON_END,
		EnterFerry = ICON_FERRY,
		PublicTransport = ICON_PASS_STATION,
		HeadTo = ICON_HEAD_TO,
	}
	
	public enum ManagedMapObjectType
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
	}
	
	public enum ManagedMediaCollectionType
	{
		Unknown = 0,
		Editorials = 1,
		Images = 2,
		Reviews = 3,
	}
	
	public enum ManagedMobilityMode
	{
		Unknown = 0,
		None = 1,
		Walk = 2,
		Drive = 3,
	}
	
	public enum ManagedPlural
	{
		PLURAL_NONE = 0,
		PLURAL_MANEUVER = 1,
		PLURAL_CONNECTOR = 2,
		PLURAL_INDETERMINATE = 3,
	}
	
	public enum ManagedRenderMode
	{
		Software = 0,
		Hardware = 1,
	}
	
	/// <summary>
	/// Aliases compare equal to the member they name. A value read as NotFound, 8, therefore also
	/// equals DataNotFound, and ToString returns one of the two names.
	/// </summary>
	public enum ManagedResultStatusCode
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
		// Names the app uses for the values above.
		Success = Ok,
		BadRequestMissingParameter = Created,
		BadRequestWrongParameter = Accepted,
		BadRequestWrongContent = NoContent,
		CommunicationAborted = Cancelled,
		RetryLaterBackOff = Busy,
		DataUploadedOrUpdated = Incomplete,
		CommunicationFailureNoNetwork = NetworkRequired,
		CommunicationExceptionRetryLater = ServerConnectionError,
		InternalError = ServerInternalError,
		InternalErrorServiceUnavailable = ServiceUnavailable,
		NoDataToUploadOrUpdate = MovedPermanently,
		RequestDenied = BadRequest,
		RequestDeniedAuthenticationFailed = Unauthorized,
		RequestDeniedAuthorizationFailed = Forbidded,
		RequestDispatchingFailedUnsupportedContentType = NotAcceptable,
		RequestDispatchingFailedUnsupportedMethod = ResourceGone,
		DataNotFound = NotFound,
		RequestTimeout = Timeout,
	}
	
	/// <summary>
	/// Numbers are bit masks. The two low bits hold the direction, with DIR_BOTH equal to
	/// DIR_FORWARD | DIR_BACKWARD, and attributes start at 256. For example, TUNNEL | DIR_FORWARD
	/// is 16385, and 16385 &amp; DIR_BOTH gives 1, which is forward.
	/// </summary>
	public enum ManagedRoadElementAttribute
	{
		/// <summary>
		/// Both DIR_NO_CARS and UNDEFINED are 0, so a value with no direction bits reads as either
		/// name.
		/// </summary>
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
	}
	
	public enum ManagedRouteElementType
	{
		ELEMENT_PUBLIC_TRANSPORT = 0,
		ELEMENT_ROAD = 1,
		// Names the app uses for the values above.
		PublicTransit = ELEMENT_PUBLIC_TRANSPORT,
		TransitLink = ELEMENT_PUBLIC_TRANSPORT,
		Biking = 2,
	}
	
	/// <summary>
	/// The errors are negative numbers, and success is 0. Test for success with equality to
	/// ErrorNone or NoError.
	/// </summary>
	public enum ManagedRouterError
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
		// Names the app uses for the values above.
		NoError = ErrorNone,
	}
	
	/// <summary>
	/// EModeTrack has no alias, while PublicTransport names pedestrian routing with transit, which
	/// is 2.
	/// </summary>
	public enum ManagedTRouteMode
	{
		EModeCar = 0,
		EModePedestrian = 1,
		EModePedestrianWithTransit = 2,
		EModeTrack = 3,
		// Names the app uses for the values above.
		Car = EModeCar,
		Pedestrian = EModePedestrian,
		PublicTransport = EModePedestrianWithTransit,
	}
	
	public enum ManagedTRouteType
	{
		ETypeFastest = 0,
		ETypeShortest = 1,
		ETypeEconomic = 2,
		// Names the app uses for the values above.
		Fastest = ETypeFastest,
	}
	
	public enum ManagedTextFormat
	{
		Html = 0,
		Plain = 1,
		// Names the app uses for the values above.
		PlainText = Plain,
	}
	
	public enum ManagedTrafficDir
	{
		TRAFFIC_DIR_LEFT = 0,
		TRAFFIC_DIR_RIGHT = 1,
	}
	
	/// <summary>
	/// Lines can carry several attributes at once. For example, ATTRIBUTE_EXPRESS |
	/// ATTRIBUTE_ONBOARD_FOOD is 17.
	/// </summary>
	[Flags]
	public enum ManagedTransitLineAttribute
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
	
	public enum ManagedTransitOption
	{
		TRANSIT_ONLY_SLEEPER = 0,
		TRANSIT_ONLY_BARRIER_FREE = 1,
		TRANSIT_UNLIMITED_CHANGES = 2,
	}
	
	[Flags]
	public enum ManagedTransitRouteElementAttribute
	{
		ATTRIBUTE_NONE = 0,
		ATTRIBUTE_BARRIER_FREE = 1,
	}
	
	public enum ManagedTransitRouteElementLineStyle
	{
		LINE_STYLE_SOLID = 0,
		LINE_STYLE_DOTTED = 1,
		LINE_STYLE_DASHED = 2,
		LINE_STYLE_UNDEFINED = 3,
	}
	
	public enum ManagedTransitRouteStopAttribute
	{
		ELEVATOR = 1,
		ESCALATOR = 2,
		STAIRS = 4,
	}
	
	[Flags]
	public enum ManagedTransitStopAttribute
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
	public enum ManagedTransitStopParkingSize
	{
		PARKING_SIZE_UNKNOWN = 0,
		PARKING_SIZE_5_OR_LESS = 1,
		PARKING_SIZE_10_OR_LESS = 2,
		PARKING_SIZE_50_OR_LESS = 3,
		PARKING_SIZE_200_OR_LESS = 4,
		PARKING_SIZE_MORE_THAN_200 = 5,
	}
	
	/// <summary>
	/// Types are single bits, so a set of types combines them. For example, Bus | Metro is 17.
	/// Train aliases TRANSIT_TYPE_TRAIN_REGIONAL, which is 128, not the rail regional value 64.
	/// </summary>
	[Flags]
	public enum ManagedTransitType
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
		// Names the app uses for the values above.
		Bus = TRANSIT_TYPE_BUS_PUBLIC,
		Metro = TRANSIT_TYPE_RAIL_METRO,
		Subway = TRANSIT_TYPE_RAIL_METRO,
		Tram = TRANSIT_TYPE_RAIL_LIGHT,
		LightRail = TRANSIT_TYPE_RAIL_LIGHT,
		Train = TRANSIT_TYPE_TRAIN_REGIONAL,
		HighSpeed = TRANSIT_TYPE_TRAIN_HIGH_SPEED,
		Monorail = TRANSIT_TYPE_MONORAIL,
		Aerial = TRANSIT_TYPE_AERIAL,
		Cable = TRANSIT_TYPE_AERIAL,
		GondolaLift = TRANSIT_TYPE_AERIAL,
		Chairlift = TRANSIT_TYPE_AERIAL,
		Funicular = TRANSIT_TYPE_INCLINED,
		Ship = TRANSIT_TYPE_WATER,
	}
	
	/// <summary>
	/// TURN_ROUNDABOUT_n equals 11+n, so exit 4 is 15. Straight_Keep_Middle is a separate value,
	/// 24, and is not the same as Keep_Middle, which is 2.
	/// </summary>
	public enum ManagedTurnId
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
		// Names the app uses for the values above.
		Ahead = TURN_NO_TURN,
		Keep_Middle = TURN_KEEP_MIDDLE,
		Straight_Keep_Middle = 24,
		Right_Keep_Right = TURN_KEEP_RIGHT,
		Right_Slightly = TURN_LIGHT_RIGHT,
		Right_Normally = TURN_QUITE_RIGHT,
		Right_Sharply = TURN_HEAVY_RIGHT,
		Left_Keep_Left = TURN_KEEP_LEFT,
		Left_Slightly = TURN_LIGHT_LEFT,
		Left_Normally = TURN_QUITE_LEFT,
		Left_Sharply = TURN_HEAVY_LEFT,
		Roundabout_Turn_Exit_Opposite_1 = TURN_ROUNDABOUT_1,
		Roundabout_Turn_Exit_Opposite_2 = TURN_ROUNDABOUT_2,
		Roundabout_Turn_Exit_Opposite_3 = TURN_ROUNDABOUT_3,
		Roundabout_Turn_Exit_Opposite_4 = TURN_ROUNDABOUT_4,
		Roundabout_Turn_Exit_Opposite_5 = TURN_ROUNDABOUT_5,
		Roundabout_Turn_Exit_Opposite_6 = TURN_ROUNDABOUT_6,
		Roundabout_Turn_Exit_Opposite_7 = TURN_ROUNDABOUT_7,
		Roundabout_Turn_Exit_Opposite_8 = TURN_ROUNDABOUT_8,
		Roundabout_Turn_Exit_Opposite_9 = TURN_ROUNDABOUT_9,
		Roundabout_Turn_Exit_Opposite_10 = TURN_ROUNDABOUT_10,
		Roundabout_Turn_Exit_Opposite_11 = TURN_ROUNDABOUT_11,
		Roundabout_Turn_Exit_Opposite_12 = TURN_ROUNDABOUT_12,
	}
	
	public enum ManagedUnitSystem
	{
		METRIC = 0,
		IMPERIAL = 1,
		IMPERIAL_US = 2,
	}
	
	/// <summary>
	/// The first nine members carry the numbers 0 to 8, and the aliases reuse them.
	/// DownLoadingUpdates alone adds the new value 9.
	/// </summary>
	public enum ManagedUpdateStatus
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
		// Names the app uses for the values above.
		UpdatesAvailable = DownloadAvailable,
		UpdatesReadyToInstall = InstallationAvailable,
		Installed = InstallationSuccessful,
		InstallError = InstallationFailed,
		UpdateError = ConnectionError,
		DownLoadingUpdates = 9,
	}
	
	public enum ManagedViewType
	{
		Mercator = 0,
		Equirectangular = 1,
		Globe = 2,
		// Names the app uses for the values above.
		Map = Mercator,
	}
	
	/// <summary>
	/// Options are single bits and can be combined. For example, ALLOW_TOLLROADS | ALLOW_TUNNELS is
	/// 10; check each one with &amp;.
	/// </summary>
	public enum ManagedViolatedOptions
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
	}
}
