/*
 * Owns the app's single map control and how it behaves at startup. Starting the service builds the
 * control, registers info bubble templates and behaviors, creates the shared layers, and restores
 * the tracking, interaction and zoom state saved when the app closed. HandleStartup listens to
 * location updates and map touches until a fine position arrives. Unless the user touched the map
 * first, it then animates to that position and turns tracking on once the view settles. Other
 * methods reapply a saved info bubble, fill in its distance when positioning allows, and decide
 * whether the my-position bubble opens at launch.
 */
using System;
using System.Device.Location;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Extensions;
using CydeNo.OneWorld;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.LiveSight;
using CydeNo.UIComponents.MapEngines;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIComponents.Routes;
using CydeNo.UIComponents.Venue;
using MapViewChangedEventArgs = CydeNo.OneWorld.MapViewChangedEventArgs;

namespace CydeNo.Services
{
	/// <summary>
	/// Only one instance may exist. The constructor stores it in the static field that Current and
	/// the static LocationSource property read.
	/// </summary>
	public class MapService : IApplicationService
	{
		/// <summary>
		/// Property key for map tracking.
		/// </summary>
		private const string MapTrackingKey = "MapService.Tracking";

		/// <summary>
		/// Property key for map zoom level.
		/// </summary>
		private const string MapZoomLevelKey = "MapService.ZoomLevel";

		/// <summary>
		/// Property key for map center position.
		/// </summary>
		private const string MapCenterGeoKey = "MapService.MapCenter";

		/// <summary>
		/// Property key for map interactions.
		/// </summary>
		private const string MapInteractionKey = "MapService.MapInteraction";

		/// <summary>
		/// Guards the check-and-set of instance, so two threads constructing at once cannot both
		/// pass the null check.
		/// </summary>
		private static readonly object LockObj = new object();

		/// <summary>
		/// Holds application settings data.
		/// </summary>
		private readonly EnablerSettings enablerSettings;

		/// <summary>
		/// Registered in CreateEngine for three bubble types, so all of them share this one
		/// behavior object.
		/// </summary>
		private readonly DirectionsSecondaryActionBehavior directionsSecondaryActionBehavior =
			new DirectionsSecondaryActionBehavior();

		private readonly AdsSecondaryActionBehavior adsSecondaryActionBehavior =
			new AdsSecondaryActionBehavior();

		/// <summary>
		/// Volatile, so Current's read outside the lock sees the value written under it.
		/// </summary>
		private static volatile MapService instance;

		/// <summary>
		/// Becomes true when the user touches the map or when the startup zoom view change
		/// completes. While true, it stops the automatic startup zoom and makes ApplyDefaults leave
		/// tracking off. It is saved and restored with the tombstone keys.
		/// </summary>
		private bool mapInteractionDetected;

		private VenueWrapper venueWrapper;

		public MapService(IMapSettings settings)
		{
			lock (LockObj)
			{
				// A second construction throws instead of replacing the stored instance.
				if (instance != null)
				{
					throw new InvalidOperationException(
						"You must not create a second instance of MapService class. Use the Current property instead");
				}
				
				instance = this;
				
				MapInteractionDetected = false;
				// Settings that are already EnablerSettings are used as they are; any other
				// IMapSettings are passed to EnablerSettings.Create.
				enablerSettings = settings as EnablerSettings ?? EnablerSettings.Create(settings);
			}
		}

		public static MapService Current
		{
			get
			{
				if (instance == null)
				{
					lock (LockObj)
					{
						if (instance == null) { }
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Write-only. Switching tracking off through this setter also clears heads-up mode, which
		/// direct writes to MapControl.IsTracking do not.
		/// </summary>
		public bool IsMapTracking
		{
			set
			{
				MapControl.IsTracking = value;
				if (!value)
				{
					MapControl.IsHeadsUp = false;
				}
			}
		}

		public bool MapInteractionDetected
		{
			get
			{
				return mapInteractionDetected;
			}

			set
			{
				mapInteractionDetected = value;
			}
		}

		public UIComponents.MapControl MapControl { get; private set; }

		public OverlayPresenter OverlayPresenter { get; internal set; }

		public bool IsDefaultPosition
		{
			// True only when the zoom is exactly the minimum and the center lies within tolerance
			// 5 of the default center, as judged by ComparePositions.
			get { return MapControl.ZoomLevel.Equals(OneWorld.Map.MinimumZoom) && MapMathHelper.ComparePositions(MapControl.Center, OneWorld.Map.DefaultCenter, 5); }
		}

		public VenueWrapper VenueWrapper 
		{
			get
			{
				return venueWrapper;
			}
		}

		internal RevGeoCoderService RevGeoCoderService { get; private set; }

		private static ILocationSource LocationSource 
		{
			get
			{
				// Yields the inner source only when the map's location source is a
				// LocationProvider; otherwise it returns null, which ApplyInfoBubbleState checks
				// for.
				if(Current != null && Current.MapControl != null && (Current.MapControl.LocationSource is LocationProvider))
				{
					return (Current.MapControl.LocationSource as LocationProvider).LocationSource;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Method is invoked when service starts.
		/// </summary>
		/// <param name="context">Service context.</param>
		public void StartService(ApplicationServiceContext context)
		{
			// CreateEngine must run before Restore, because Restore reads and writes MapControl.
			CreateEngine();
			if(venueWrapper == null)
			{
				venueWrapper = new VenueWrapper();
			}
			Restore();
			// Closing the app calls Tombstone, so the state below is written on every normal close
			// until StopService detaches the handler.
			PhoneApplicationService.Current.Closing += OnApplicationClosing;
		}

		/// <summary>
		/// Method is invoked when service stops.
		/// </summary>
		public void StopService()
		{
			PhoneApplicationService.Current.Closing -= OnApplicationClosing;
		}

		/// <summary>
		/// Save map settings before switching page or tombsotning.
		/// </summary>
		public void Tombstone()
		{
			Storage.SetTombstoneKey(MapInteractionKey, mapInteractionDetected);
			Storage.SetTombstoneKey(MapTrackingKey, MapControl.IsTracking);

			if (MapControl != null)
			{
				Storage.SetTombstoneKey(MapZoomLevelKey, MapControl.ZoomLevel);
				Storage.SetTombstoneKey(MapCenterGeoKey, MapControl.Center);
			}
		}

		/// <summary>
		/// Restore map settings after activating or after tombstoning. 
		/// </summary>
		public void Restore()
		{
			// Each value falls back to the current one when its key is absent, so a fresh start
			// keeps the constructor and CreateEngine values.
			mapInteractionDetected = Storage.GetTombstoneValue(MapInteractionKey, mapInteractionDetected);
			// Goes through IsMapTracking, so a restored false also clears heads-up.
			IsMapTracking = Storage.GetTombstoneValue(MapTrackingKey, MapControl.IsTracking);

			// NaN marks a missing key, leaving the zoom that CreateEngine took from the settings.
			var zoomLevel = Storage.GetTombstoneValue(MapZoomLevelKey, double.NaN);
			if (!double.IsNaN(zoomLevel))
			{
				MapControl.ZoomLevel = zoomLevel;
			}
		}

		public void ApplyDefaults()
		{
			var app = Application.Current as App;
			if (app == null)
			{
				return;
			}

			// Tracking starts only if the user has not touched the map yet. The center uses
			// latitude 0 with the default center's longitude.
			IsMapTracking = !MapInteractionDetected;
			MapControl.Center = new GeoCoordinate(0d, OneWorld.Map.DefaultCenter.Longitude);
			MapControl.ZoomLevel = OneWorld.Map.MinimumZoom;
		}

		public IFlippable SaveInfoBubbleState()
		{
			if (MapControl != null)
			{
				// Hands back the bubble currently on the map so it can later be given to
				// ApplyInfoBubbleState.
				return MapControl.InfoBubbleData;
			}
			return null;
		}

		public void ApplyInfoBubbleState(IFlippable data)
		{
			CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData placeData;

			// Bubbles with no location, or an unknown one, are silently not shown.
			if (data == null || data.Location == null || data.Location.IsUnknown)
			{
				return;
			}

			// A my-position bubble is closed instead of shown while positioning is disabled.
			if (((data is MyPositionInfoBubbleData)) &&
				!LocationHelper.IsPositioningEnabled)
			{
				data.Close();
				return;
			}

			placeData = data as CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

			//Not recalculate distance if no changes in location data
			if (placeData != null && LocationSource != null)
			{
			    var location = LocationSource.Location;
				// Without a fine fix, the distance is set to -1. On NoSatelliteSignal, a one-shot
				// listener detaches on the next status change and assigns the distance only if
				// that change brings a fine status with a known location. Example:
				// NoSatelliteSignal then RoughPosition removes the listener, so a later
				// FinePosition leaves the distance at -1.
				if (placeData.Location == null || placeData.Location.IsUnknown || LocationSource.Status != LocationStatus.FinePosition)
                {
                    placeData.Distance = -1;
				    EventHandler<LocationStatus> statusListener = null;
					if(LocationSource.Status == LocationStatus.NoSatelliteSignal)
					{
						statusListener = (sender, status) =>
							{
								LocationSource.StatusChanged -= statusListener;
								if (LocationSource.Status != LocationStatus.FinePosition)
									{
										return;
									}
								location = LocationSource.Location;
								if (location == null || location.IsUnknown)
									{
										return;
									}
									placeData.AssignDistance();
							};
						LocationSource.StatusChanged += statusListener;
					}
                }
                else
                {
                    // Exceptions from AssignDistance are swallowed, so the bubble is still shown.
                    try
                    {
                        if (location != null && !location.IsUnknown)
                        {
                            placeData.AssignDistance();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
			}

			var data2 = data as OneWorld.PositionInfoBubbleData;
			if (data2 != null)
			{
				data2.UpdateDistanceProperty();
			}
			
			if(placeData != null && placeData.SearchResult != null)
			{
				// My-position and venue results lose their marker image before the bubble is
				// shown.
				if (placeData.SearchResult.IsMyPosition || placeData.SearchResult.IsVenue)
				{
					placeData.MarkerImage = null;
				}
			}
			
			MapControl.ShowInfoBubble(data, false);
		}

		public async Task CloseInfoBubble(bool animate = false)
		{
			await MapControl.Layers.CloseOpenInfoBubble(animate);
		}

		/// <summary>
		/// Either opens the my-position bubble now or arms handlers that open it after a later view
		/// change or a position-control tap.
		/// </summary>
		public async Task HandleMyPositionInfobubbleInitialState(bool showAtStartup)
		{
			var handler = default(EventHandler<MapViewChangedEventArgs>);
			handler = async (s, e) =>
			{
				var control = MapControl;

					//This workaround is necessary to avoid unwanted opening of my position infobubble
					//e.canceled = true means that the map center changed without user interaction
				if (e != null && e.Canceled && control.IsTracking &&
					!MapMathHelper.ComparePositions(control.Center, control.LocationSource.Location, 10) &&
					control.LocationSource.Status == LocationStatus.FinePosition)
				{
					return;
				}

				// From here the handler runs at most once per registration.
				control.ViewChanged -= handler;
				// When this condition fails, the method is re-entered with showAtStartup false
				// without awaiting it, which waits for a position-control tap.
				if (!showAtStartup || control.IsTracking || (!control.IsInfoBubbleOpen && (control.IsTracking || e == null || !e.Canceled)))
				{
					var settings = MapControl.Settings as EnablerSettings;
					// if LiveSight is showing, we don't want to display information about your current position
					if (settings != null && Current.MapControl.LiveSight != null && !Current.MapControl.LiveSight.IsVisible)
					{
						LocationStatus locationStatus = control.LocationSource.Status;
						GeoCoordinate location = control.LocationSource.Location;

						// Opens at once with a fine fix, or with NoPosition or NoSatelliteSignal
						// when a last known location exists.
						if (locationStatus == LocationStatus.FinePosition || ((locationStatus == LocationStatus.NoPosition || locationStatus == LocationStatus.NoSatelliteSignal) && !location.IsUnknown))
						{
							settings.SetIsMyPositionInfoBubbleOpened(true);
						}
						else
						{
							EventHandler<LocationStatus> statusHandler = null;
							// Detaches on the first Fine or Rough status with a known location,
							// but opens only on Fine. A Rough status therefore ends the wait
							// without opening the bubble.
							statusHandler = async (sender, status) =>
							{
								GeoCoordinate currentLocation = control.LocationSource.Location;
								if ((status == LocationStatus.FinePosition || status == LocationStatus.RoughPosition) && (!currentLocation.IsUnknown))
								{
									control.LocationSource.StatusChanged -= statusHandler;
									if (status == LocationStatus.FinePosition)
									{
										settings.SetIsMyPositionInfoBubbleOpened(true);
									}
								}
							};

							control.LocationSource.StatusChanged += statusHandler;
						}

						// Cleared after the check in either branch, so the startup bubble is not
						// attempted again.
						SettingsService.Current.ApplicationSettings.ShowArInfobubbleAtStartup = false;
					}
				}
				else
				{
					HandleMyPositionInfobubbleInitialState(false);
				}
			};

			if (showAtStartup)
			{
				// Runs the handler immediately when tracking without a position or signal, or when
				// the center is already within 10 of the location. Otherwise it waits for the next
				// view change.
				if ((MapControl.IsTracking && (MapControl.LocationSource.Status == LocationStatus.NoPosition || MapControl.LocationSource.Status == LocationStatus.NoSatelliteSignal)) || 
					(!MapControl.Center.IsUnknown && !MapControl.LocationSource.Location.IsUnknown && MapMathHelper.ComparePositions(MapControl.Center, MapControl.LocationSource.Location, 10)))
				{
					//Run handler only if control center is near this.Location
					//As a consequence infobubble is opened only if current location is a new location (not last known location)
					handler(null, null);
				}
				else
				{
					MapControl.ViewChanged += handler;
				}
			}
			else
			{
				// Without startup display, the first tap on the position control arms the view
				// change handler once.
				EventHandler tapHandler = null;
				tapHandler = (s2, e2) =>
				{
					MapControl.PositionControlTap -= tapHandler;
					MapControl.ViewChanged += handler;
				};
				MapControl.PositionControlTap  += tapHandler;
			}
		}

		public void HandleStartup()
		{
			// Resets tracking and interaction, then attaches three listeners, each of which
			// retries StartupZoomToPosition. The direct call covers a fix that is already
			// available.
			MapControl.IsTracking = false;
			MapInteractionDetected = false;
			MapControl.TouchFrameEventReported += OnMapTouchFrameEventReported;
			LocationSource.LocationChanged += OnLocationChanged;
			LocationSource.StatusChanged += OnLocationStatusChanged;
			StartupZoomToPosition();
		}

		/// <summary>
		/// Create map engine.
		/// </summary>
		private void CreateEngine()
		{
			// Built before the control, using the reverse geocoder mode from the settings.
			RevGeoCoderService = new RevGeoCoderService(enablerSettings.ReverseGeoCoderMode);

			MapControl = new UIComponents.MapControl 
			{ 
				LiveSight = 
				{ 
					TextureProvider = new MapsArTextureProvider()
				} 
			};

			// Content templates for ads, maneuver, transit and route-flag bubble data.
			MapControl.InfoBubbleTemplateResolver.SetContentTemplate(typeof(AdsInfoBubbleData));
			MapControl.InfoBubbleTemplateResolver.SetContentTemplate(typeof(ManeuverMarker));
			MapControl.InfoBubbleTemplateResolver.SetContentTemplate(typeof(TransitMarkerData));
			MapControl.InfoBubbleTemplateResolver.SetContentTemplate(typeof(RouteFlagData));

			// Place, reverse-geocode and PT bubbles all share the directions behavior.
			MapControl.InfoBubbleTemplateResolver.RegisterBehavior(typeof(PlaceBubble), directionsSecondaryActionBehavior);
			MapControl.InfoBubbleTemplateResolver.RegisterBehavior(typeof(RevGeoBubble), directionsSecondaryActionBehavior);
			MapControl.InfoBubbleTemplateResolver.RegisterBehavior(typeof(PtBubble), directionsSecondaryActionBehavior);
			//WrongBackground issue: TemplateResolver needs a behavior registered for the infobubble to avoid that the old template is used
			MapControl.InfoBubbleTemplateResolver.RegisterBehavior(typeof(AdsBubbleTemplate), adsSecondaryActionBehavior);

			CreateLayers();

			MapControl.ZoomLevel = enablerSettings.ZoomLevel;
		}

		private void CreateLayers()
		{
			// Layers live in AppLayers, so a later call after the first creation returns early
			// without recreating them.
			if (AppLayers.PinLayer != null)
			{
				return;
			}

			AppLayers.PinLayer = new Layer
			{
				ZIndex = 2,
			};

			// The favorites layer receives the pin layer's ZIndex while itself sitting at -2.
			AppLayers.FavoritesLayer = new FavoritesLayer(AppLayers.PinLayer.ZIndex)
			{
				ZIndex = -2,
				IsLiveSightEnabled = false
			};

			AppLayers.MapRouteLayer = new Layer
			{
				IsLiveSightEnabled = false,
				ZIndex = -2
			};

			AppLayers.RouteLayer = new RouteLayer(MapControl.GetExtension(), enablerSettings)
			{
				ZIndex = 1,
				IsLiveSightEnabled = false
			};

			// Layers are added, and the marker handlers hooked, only when the control has no
			// layers yet. A change on either the pin or the favorites layer resyncs the two.
			if (MapControl.Layers.Count == 0)
			{
				MapControl.Layers.Add(AppLayers.RouteLayer);
				MapControl.Layers.Add(AppLayers.PinLayer);
				MapControl.Layers.Add(AppLayers.FavoritesLayer);
				MapControl.Layers.Add(AppLayers.MapRouteLayer);
				AppLayers.PinLayer.MarkersChanged += OnMarkersCollectionChanged;
				AppLayers.FavoritesLayer.MarkersChanged += OnMarkersCollectionChanged;
			}
		}

		private void OnApplicationClosing(object sender, ClosingEventArgs e)
		{
			Tombstone();
		}

		private void OnLocationStatusChanged(object sender, LocationStatus e)
		{
			StartupZoomToPosition();
		}

		private void OnLocationChanged(object sender, GeoCoordinate coord)
		{
			StartupZoomToPosition();
		}

		private void OnMapTouchFrameEventReported(object sender, MapGestureEventArgs args)
		{
			MapInteractionDetected = true;
			StartupZoomToPosition();
		}
		/// <summary>
		/// Returns false, and keeps its listeners, while there is no known fine location or while
		/// the account reports first-time use. Once a fine location arrives, all three listeners
		/// are detached. The map zooms only if the user has not touched it; the first view change
		/// afterwards sets the interaction flag and turns tracking on.
		/// </summary>
		private bool StartupZoomToPosition()
		{
			var current = LocationSource.Location;
			if (current == null || current == GeoCoordinate.Unknown ||
				LocationSource.Status != LocationStatus.FinePosition ||
				HERE.Account.Phone.AccountManager.FtuService.IsFirstTimeUse)
			{
				return false;
			}

			LocationSource.StatusChanged -= OnLocationStatusChanged;
			LocationSource.LocationChanged -= OnLocationChanged;
			MapControl.TouchFrameEventReported -= OnMapTouchFrameEventReported;

			if (MapInteractionDetected)
			{
				return false;
			}

			EventHandler<MapViewChangedEventArgs> handler = null;
			handler = (s, e) =>
				{
					MapControl.ViewChanged -= handler;
					MapInteractionDetected = true;
					MapControl.IsTracking = true;
				};

			MapControl.ViewChanged += handler;
			MapControl.SetView(MapAnimationKind.Parabolic, current, OneWorld.Map.DefaultZoom);
			
			return true;
		}

		private void OnMarkersCollectionChanged(object sender, MapObjectCollectionChangedEventArgs e)
		{
			// Any change to the markers of either layer resyncs the pin and favorites layers.
			AppLayers.SyncLayers(AppLayers.PinLayer, AppLayers.FavoritesLayer);
		}
	}
}
