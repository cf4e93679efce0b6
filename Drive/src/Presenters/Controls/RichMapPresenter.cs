/*
 * Wraps a rich map control and its gesture-enabled map extension behind one presenter, adding
 * sub-presenters for zoom buttons, compass, helicopter view, back-to-my-position and battery icon,
 * plus a traffic presenter. The constructor wires control events and map settings, sets the
 * default zoom and zoom bounds, then applies settings and gesture configuration, in that order.
 * Every zoom change made through ZoomLevel or MoveTo derives pitch from zoom via
 * GetPitchForZoomLevel, so the map tilts only above a zoom threshold. Gesture and zoom-button
 * handlers share isPanning, HasUserInteraction and a guard timer that clears the interaction flag
 * two seconds after input stops. Terminate undoes the wiring and disposes the extension.
 */
using Drive.Controls;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.FrameworkExtensions.Wrappers;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Device.Location;
using System.Windows.Input;
using Windows.Foundation;
using System.Windows.Media;
using Microsoft.Phone.Maps.Controls;

namespace Drive.Presenters.Controls
{
	public class RichMapPresenter : IRichMapPresenter
	{
		#region Public Constants

		/// <summary>
		/// Lower zoom bound, used both as the extension's MinZoomLevel and as the clamp in ZoomOut.
		/// </summary>
		public const double MIN_ZOOM_LEVEL = 3.0;

		#endregion



		#region Private Constants

		/// <summary>
		/// Step applied by one zoom-button press, e.g. 17.62 becomes 17.79 on zoom in.
		/// </summary>
		private const double ZOOM_SCALE_DELTA = 0.17;
		private const double DEFAULT_ZOOM_LEVEL = 17.62;

		/// <summary>
		/// Upper zoom bound, used as the extension's MaxZoomLevel and as the clamp in ZoomIn, so
		/// 19.9 plus one step (20.07) is stored as 20.
		/// </summary>
		private const int MAX_ZOOM_LEVEL = 20;

		/// <summary>
		/// Below this zoom the pitch is forced to zero; between this and the high threshold the
		/// pitch is interpolated linearly.
		/// </summary>
		private const int PITCH_CHANGE_LOW_ZOOM_LEVEL_THRESHOLD = 13;
		/// <summary>
		/// Above this zoom the full perspective angle is used as pitch.
		/// </summary>
		private const int PITCH_CHANGE_HIGH_ZOOM_LEVEL_THRESHOLD = 15;

		/// <summary>
		/// Seconds of quiet after the last zoom-button press or gesture end before
		/// HasUserInteraction drops back to false.
		/// </summary>
		private const int INTERACTION_GUARD_TIME_S = 2;

		#endregion



		#region Public Events

		/// <summary>
		/// Raised only for zoom-button zooming, through SetZoomLevel, and always with null event
		/// arguments rather than EventArgs.Empty.
		/// </summary>
		public event System.EventHandler<System.EventArgs> UserZoomLevelChanged;

		public event System.EventHandler<System.EventArgs> AnimationDone;

		public event System.EventHandler<System.EventArgs> PanningStarted;

		public event System.EventHandler<System.EventArgs> PanningEnded;

		public event System.EventHandler<System.EventArgs> PinchStarted;

		/// <summary>
		/// Carries the map objects found under the tap point; the sequence can be empty when the
		/// extension reports nothing there.
		/// </summary>
		public event System.EventHandler<Drive.FrameworkExtensions.EventArgs<System.Collections.Generic.IEnumerable<Nokia.CALTATO.IMapObject>>> Tap;

		public event System.EventHandler<MapPitchChangedEventArgs> PitchChanged;

		public event System.EventHandler<MapHeadingChangedEventArgs> HeadingChanged;

		public event System.EventHandler<System.EventArgs> BackToMyPositionTapped;

		public event System.EventHandler<System.EventArgs> HelicopterViewTapped;

        /// <summary>
        /// Handlers are attached straight to the raw map control's event rather than relayed, so
        /// they receive whatever sender and arguments that control passes; the same holds for the
        /// three events below.
        /// </summary>
        public event System.EventHandler<MapTransformCenterChangedEventArgs> TransformCenterChanged
        {
            add { map.RawMapControl.TransformCenterChanged += value; }
            remove { map.RawMapControl.TransformCenterChanged -= value; }
        }
        public event System.EventHandler BeforeTransformCenterChanged
        {
            add { map.BeforeTransformCenterChanged += value; }
            remove { map.BeforeTransformCenterChanged -= value; }
        }

        public event System.EventHandler<MapCenterChangedEventArgs> CenterChanged
        {
            add { map.RawMapControl.CenterChanged += value; }
            remove { map.RawMapControl.CenterChanged -= value; }
        }

        public event System.EventHandler<System.Windows.Input.GestureEventArgs> CompassButtonTapped
        {
            add { compassButtonPresenter.Tap += value; }
            remove { compassButtonPresenter.Tap -= value; }
        }
        #endregion



		#region Properties

		/// <summary>
		/// True from the first pan, pinch or zoom-button press until the guard timer ticks after
		/// input has stopped.
		/// </summary>
		public bool HasUserInteraction { get; private set; }

		public IRichMap Map
		{
			get { return map; }
		}

		/// <summary>
		/// Forces zero pitch, but only when pitch is next computed (zoom change, MoveTo, pinch or
		/// perspective change); setting it does not tilt the map by itself.
		/// </summary>
		public bool Force2DMode { get; set; }

		/// <summary>
		/// Setting the perspective re-derives pitch for the current zoom, so a new angle takes
		/// effect immediately unless the zoom is below the low threshold or 2D mode is on.
		/// </summary>
		public Perspective PerspectiveAngle
		{
			get
			{
				return perspective;
			}

			set
			{
				perspective = value;
				Pitch = GetPitchForZoomLevel(ZoomLevel);
			}
		}

		public System.Device.Location.GeoCoordinate Center
		{
			get
			{
				return map.Center;
			}

			set
			{
				map.Center = value;
			}
		}

		public double ZoomLevel
		{
			get
			{
				return map.ZoomLevel;
			}

			set
			{
				// Zoom is written before pitch because pitch is derived from the map's zoom as
				// read back through the getter.
				map.ZoomLevel = value;
				Pitch = GetPitchForZoomLevel(ZoomLevel);
			}
		}

		public double Heading
		{
			get
			{
				return map.Heading;
			}

			set
			{
				map.Heading = value;
			}
		}

		public bool TrafficEventsTapEnabled
		{
			get
			{
				return map.TrafficEventsTapEnabled;
			}
			set
			{
				map.TrafficEventsTapEnabled = value;
			}
		}

		public double Pitch
		{
			get
			{
				return map.Pitch;
			}

			// Private so pitch only comes from GetPitchForZoomLevel; callers steer it through
			// zoom, perspective or the explicit MoveTo overload.
			private set
			{
				map.Pitch = value;
			}
		}

		public System.Windows.Rect Viewport
		{
			get
			{
				return map.Viewport;
			}
		}

		/// <summary>
		/// The visibility properties below are write-only and map a bool to Visible or Collapsed.
		/// </summary>
		public bool WatermarkVisible
		{
			set { map.WatermarkVisibility = (value ? Visibility.Visible : Visibility.Collapsed); }
		}

		public bool ZoomButtonsVisible
		{
			set { map.ZoomButtonsVisibility = (value ? Visibility.Visible : Visibility.Collapsed); }
		}
		public bool CompassButtonVisibile
		{
			set { map.CompassButtonVisibility = (value ? Visibility.Visible : Visibility.Collapsed); }
		}
		public bool HelicopterViewButtonVisibile
		{
			set { map.HelicopterViewButtonVisibility = (value ? Visibility.Visible : Visibility.Collapsed); }
		}

		public bool TrafficFlowEnabled
		{
			set { map.TrafficFlowEnabled = value; }
		}

		/// <summary>
		/// Stores the flag that forces zero pitch in GetPitchForZoomLevel; leaving helicopter view
		/// resets the traffic progress to DONE regardless of the passed state. Pitch is not
		/// re-applied here.
		/// </summary>
		public void SetTrafficHelicopterView(bool isHelicopterView, TrafficRequestState trafficState)
		{
			isTrafficHelicopterView = isHelicopterView;

			if (isHelicopterView)
			{
				map.SetTrafficProgressState(trafficState);
			}
			else
			{
				map.SetTrafficProgressState(TrafficRequestState.DONE);
			}
		}

		#endregion



		#region ctor

		/// <summary>
		/// Order matters: the services, mapExtension and sub-presenters must exist before
		/// ZoomLevel, ApplySettings and ConfigureGestures, which all read them.
		/// </summary>
		public RichMapPresenter(IRichMap map)
		{
			this.map = map;

			compassButtonPresenter = new CompassButtonPresenter(map.CompassButton);

			zoomButtonsPresenter = new ZoomButtonsPresenter(map.ZoomButtons);
			zoomButtonsPresenter.ZoomIn += OnZoomButtonsZoomIn;
			zoomButtonsPresenter.ZoomOut += OnZoomButtonsZoomOut;

			helicopterButtonPresenter = new SimpleImageButtonPresenter(map.HelicopterViewButton);
			helicopterButtonPresenter.Tap += OnHelicopterViewButtonTapped;

			settingsStorage = ApplicationContext.Services.Storage;
			mapSettings = ApplicationContext.Services.MapSettings;
			daylightInfo = ApplicationContext.Services.DaylightInfo;
			myRoute = ApplicationContext.Nmaa.GetMyRoute();
			mapExtension = map.MapExtension;

			// Guard timer for HasUserInteraction; gesture handlers stop it while a gesture runs
			// and OnMapGestureEnded restarts it.
			interactionTimer = new System.Windows.Threading.DispatcherTimer();
			interactionTimer.Interval = System.TimeSpan.FromSeconds(INTERACTION_GUARD_TIME_S);
			interactionTimer.Tick += OnInteractionGuardTimerTicked;

				trafficPresenter = new TrafficPresenter(map,
				ApplicationContext.Services.Traffic,
				ApplicationContext.Services.TrafficSettings,
				ApplicationContext.Services.NetworkInfo,
				ApplicationContext.Services.Positioning,
				ApplicationContext.Services.AppSettings,
                ApplicationContext.Services.Analytics);

            map.RawMapControl.PitchChanged += OnRawMapControlPitchChanged;
			map.RawMapControl.HeadingChanged += OnRawMapControlHeadingChanged;

			mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
			mapSettings.MapSettingsChanged += OnMapSettingsChanged;

			mapExtension.AnimationDone += OnMapAnimationDone;

			// Goes through the ZoomLevel setter, so the initial pitch is computed with Force2DMode
			// and helicopter view both still false.
			ZoomLevel = DEFAULT_ZOOM_LEVEL;

			mapExtension.MaxZoomLevel = MAX_ZOOM_LEVEL;
			mapExtension.MinZoomLevel = (float)MIN_ZOOM_LEVEL;

			ApplySettings();
			ConfigureGestures();
		}

		#endregion



		#region IRichMapPresenter implementation

		/// <summary>
		/// Called at construction and on every map-settings change; applies landmarks, syncs POI
		/// categories and refreshes colors.
		/// </summary>
		public void ApplySettings()
		{
			mapExtension.LandmarksVisibility = mapSettings.Landmarks;

			SetPoiCategories();
			SetupColorScheme();
		}

		/// <summary>
		/// Pushes the scheme to the extension, recolors the current route and controls for day or
		/// night, and keeps exactly one daylight subscription when the mode is Auto. Removing the
		/// handler first prevents duplicates, since this runs again from ApplySettings and from the
		/// daylight handler itself.
		/// </summary>
		public void SetupColorScheme()
		{
			mapExtension.ConfigurationScheme = mapSettings.Scheme;

			bool isDayMode = mapSettings.DayMode;

			// The satellite setting is passed as the first argument of SetupControlsColor.
			bool isCompassVisible = mapSettings.Satelite;
			map.SetupControlsColor(isCompassVisible, isDayMode);

			if (mapRoute != null)
			{
				SetMapRouteColor(isDayMode);
			}

            zoomButtonsPresenter.IsDayMode = isDayMode;

			if (daylightInfo != null)
			{
				daylightInfo.HasDaylightChanged -= OnHasDaylightChanged;

				if (mapSettings.DayNightMode == DayNightModes.Auto)
				{
					daylightInfo.HasDaylightChanged += OnHasDaylightChanged;
				}
			}
		}

		public ITrafficControl TrafficControl
		{
			get
			{
				return map.RawTrafficControl;
			}
		}

		/// <summary>
		/// The MoveTo overloads chain downwards, filling in the current zoom, then the current
		/// heading, then the pitch derived for the target zoom.
		/// </summary>
		public void MoveTo(System.Device.Location.GeoCoordinate position, Nokia.CALTATO.Animation animation = Nokia.CALTATO.Animation.None)
		{
			MoveTo(position, ZoomLevel, animation);
		}

		public void MoveTo(System.Device.Location.GeoCoordinate position, double zoomLevel, Nokia.CALTATO.Animation animation = Nokia.CALTATO.Animation.None)
		{
			MoveTo(position, zoomLevel, map.Heading, animation);
		}

		public void MoveTo(System.Device.Location.GeoCoordinate position, double zoomLevel, double heading, Nokia.CALTATO.Animation animation = Nokia.CALTATO.Animation.None)
		{
			MoveTo(position, zoomLevel, heading, GetPitchForZoomLevel(zoomLevel), animation);
		}

		/// <summary>
		/// Converts zoom level to the extension's zoom scale and truncates heading and pitch to
		/// int, e.g. heading 45.9 is sent as 45.
		/// </summary>
		public void MoveTo(System.Device.Location.GeoCoordinate position, double zoomLevel, double heading, double pitch, Nokia.CALTATO.Animation animation = Nokia.CALTATO.Animation.None)
		{
			mapExtension.MoveTo(position.ToNMAACoordinates(),
				mapExtension.ZoomLevelToZoomScale((float)zoomLevel), (int)heading, (int)pitch, animation);
		}

		public void ZoomToRoute(Nokia.CALTATO.Route route, System.Windows.Thickness margin, Nokia.CALTATO.Animation animation = Nokia.CALTATO.Animation.None)
		{
			ZoomToRect(route.BoundingBox, margin, animation);
		}

		/// <summary>
		/// Shrinks the viewport by the margin, e.g. an 800-wide viewport with left 100 and right 50
		/// gives a 650-wide target area starting at x plus 100.
		/// </summary>
		public void ZoomToRect(Nokia.CALTATO.IGeoRect rect, System.Windows.Thickness margin, Nokia.CALTATO.Animation animation = Nokia.CALTATO.Animation.None)
		{
			double x = map.Viewport.X + margin.Left;
			double y = map.Viewport.Y + margin.Top;
			double width = map.Viewport.Width - margin.Left - margin.Right;
			double height = map.Viewport.Height - margin.Top - margin.Bottom;

			// Can lead to an exception due to negative width or height
			// Fall-back to de-fault viewport, in case margin is to large
			if (width < 0 || height < 0)
			{
				x = 0.0;
				y = 0.0;
				width = map.Viewport.Width;
				height = map.Viewport.Height;
			}

			Windows.Foundation.Rect viewport = new Windows.Foundation.Rect(x, y, width, height);

			mapExtension.MoveTo(rect,
				viewport,
				animation);
		}

		public Windows.Foundation.Point GeoToPixel(Nokia.CALTATO.IGeoCoordinates geoCoordinates)
		{
			return mapExtension.GeoToPixel(geoCoordinates);
		}

		public Nokia.CALTATO.IGeoCoordinates PixelToGeo(Windows.Foundation.Point point)
		{
			return mapExtension.PixelToGeo(point);
		}

		/// <summary>
		/// Keeps the new route in mapRoute so SetupColorScheme can recolor it, and tells the
		/// traffic presenter about it.
		/// </summary>
		public Nokia.CALTATO.IMapRoute AddRoute(Nokia.CALTATO.IRoute route)
		{
			mapRoute = new Nokia.CALTATO.MapRoute() { Route = route };
			mapExtension.AddMapObject(mapRoute);
			trafficPresenter.OnRouteAdded(mapRoute);

			return mapRoute;
		}

		public void RemoveRoute(Nokia.CALTATO.IMapRoute mapRoute)
		{
			mapExtension.RemoveMapObject(mapRoute);
			trafficPresenter.OnRouteRemoved(mapRoute);
		}

		/// <summary>
		/// The icon is added even when position is null, in which case its location is left unset.
		/// </summary>
		public Nokia.CALTATO.IMapIcon AddIcon(System.Device.Location.GeoCoordinate position, string iconPath)
		{
			MapIcon icon = MapIcon.CreateMapIcon(FwUtils.ReadImageData(iconPath));

			if (position != null)
			{
				icon.Location = position.ToNMAACoordinates();
			}

			mapExtension.AddMapObject(icon);
			return icon;
		}

		public void AddIcon(Nokia.CALTATO.IMapIcon icon)
		{
			mapExtension.AddMapObject(icon);
		}

		public void RemoveIcon(Nokia.CALTATO.IMapIcon icon)
		{
			mapExtension.RemoveMapObject(icon);
		}

		public void ShowGuidance()
		{
			mapExtension.GuidanceUpdateMode = GuidanceUpdateMode.ComputeManeuverImagePath;
		}

		/// <summary>
		/// Switching guidance off is followed by the deferred scheme reapplication described in the
		/// workaround below.
		/// </summary>
		public void RemoveGuidance()
		{
			mapExtension.GuidanceUpdateMode = GuidanceUpdateMode.None;
			ApplyMapSchemeWorkaround();
		}

		public void InvalidateMap()
		{
			mapExtension.Invalidate();
		}

		public void SetViewport(System.Windows.Rect viewport, System.Windows.Size rawMapSize, bool isFullScreen, double transitionTime = 0.0)
		{
			map.SetViewport(viewport, rawMapSize, isFullScreen, transitionTime);
		}

		public bool SetRelativeTransformedCenter(System.Windows.Point transformedCenter, System.Action callback)
		{
			return map.SetRelativeTransformedCenter(transformedCenter, callback);
		}

		public bool SetAbsoluteTransformedCenter(System.Windows.Point transformedCenter, System.Action callback)
		{
			return map.SetAbsoluteTransformedCenter(transformedCenter, callback);
		}

		/// <summary>
		/// Writes center, zoom and heading under fixed keys that LoadStateFrom reads back.
		/// </summary>
		public void SaveStateTo(System.Collections.Generic.IDictionary<string, object> state)
		{
			state["Latitude"] = map.Center.Latitude;
			state["Longitude"] = map.Center.Longitude;
			state["ZoomLevel"] = ZoomLevel;
			state["Heading"] = map.Heading;
		}

		/// <summary>
		/// Each value is restored only if its key exists; the center needs both coordinates. Zoom
		/// uses the property, so pitch is recomputed for it.
		/// </summary>
		public void LoadStateFrom(System.Collections.Generic.IDictionary<string, object> state)
		{
			if (state.ContainsKey("ZoomLevel"))
			{
				ZoomLevel = state.LoadValueFrom<double>("ZoomLevel");
			}

			if (state.ContainsKey("Heading"))
			{
				map.Heading = state.LoadValueFrom<double>("Heading");
			}

			if (state.ContainsKey("Latitude") && state.ContainsKey("Longitude"))
			{
				double latitude = state.LoadValueFrom<double>("Latitude");
				double longitude = state.LoadValueFrom<double>("Longitude");
				map.Center = new System.Device.Location.GeoCoordinate(latitude, longitude);
			}
		}

        public void PersistState()
        {
            settingsStorage.AddOrUpdateValue("Center", map.Center);
            settingsStorage.AddOrUpdateValue("ZoomLevel", ZoomLevel);
            settingsStorage.AddOrUpdateValue("Heading", map.Heading);
        }

        /// <summary>
        /// Returns false and leaves the map untouched when no center was saved; otherwise missing
        /// zoom and heading fall back to 0, and zoom 0 gives zero pitch.
        /// </summary>
        public bool LoadPersistedState()
        {
            bool success = false;

            GeoCoordinate savedCenter = settingsStorage.GetValueOrDefault<GeoCoordinate>("Center", null);
            if (savedCenter != null)
            {
                map.Center = savedCenter;
                ZoomLevel = settingsStorage.GetValueOrDefault<double>("ZoomLevel",0);
                map.Heading = settingsStorage.GetValueOrDefault<double>("Heading",0);

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Unsubscribes every handler added in the constructor and ConfigureGestures, stops the
        /// sub-presenters, and disposes mapExtension last because the preceding steps still use it.
        /// </summary>
        public void Terminate()
		{
			interactionTimer.Tick -= OnInteractionGuardTimerTicked;
			mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
			map.RawMapControl.PitchChanged -= OnRawMapControlPitchChanged;
			map.RawMapControl.HeadingChanged -= OnRawMapControlHeadingChanged;
			mapExtension.AnimationDone -= OnMapAnimationDone;
			mapExtension.MapPanTriggered -= OnMapPanTriggered;
			mapExtension.MapTapTriggered -= OnMapTapTriggered;
			mapExtension.MapPinchTriggered -= OnMapPinchTriggered;
			mapExtension.MapGestureEnded -= OnMapGestureEnded;
			daylightInfo.HasDaylightChanged -= OnHasDaylightChanged;
			daylightInfo = null;
			if (backToMyPositionPresenter != null)
			{
				backToMyPositionPresenter.Tap -= OnBackToMyPositionTapped;
			}
			if (batteryIconPresenter != null)
			{
				batteryIconPresenter.Terminate();
			}

			trafficPresenter.Terminate();
			StopInteractiveCompass();

			mapExtension.Dispose();
		}

		public void SetMapControlsVisibility(bool visible)
		{
			map.SetMapControlsVisibility(visible);
		}

		/// <summary>
		/// Lazily creates the back-to-my-position presenter on first use, then starts it with this
		/// presenter before sliding it in.
		/// </summary>
		public void SlideInBackToMyPosition(double duration = 0.0)
		{
			if (backToMyPositionPresenter == null)
			{
				CreateBackToMyPosition();
			}
			backToMyPositionPresenter.Start(this);
			backToMyPositionPresenter.SlideIn(duration);
		}

		/// <summary>
		/// Also creates the presenter lazily so a slide-out before any slide-in still has a target.
		/// </summary>
		public void SlideOutBackToMyPosition(double duration = 0.0)
		{
			if (backToMyPositionPresenter == null)
			{
				CreateBackToMyPosition();
			}
			backToMyPositionPresenter.Stop();
			backToMyPositionPresenter.SlideOut(duration);
		}

		public void SetCompassButtonEnabled(bool isEnabled)
		{
			compassButtonPresenter.IsEnabled = isEnabled;
		}

		/// <summary>
		/// Does nothing unless the battery icon feature is switched on; the icon presenter is
		/// created on first use, as in SlideOutBatteryIcon.
		/// </summary>
		public void SlideInBatteryIcon(double duration = 0.0)
		{
			if (FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.BatteryIcon))
			{
				if (batteryIconPresenter == null)
				{
					batteryIconPresenter = new BatteryIconPresenter(map.CreateBatteryIcon());
				}

				batteryIconPresenter.SlideIn(duration);
			}
		}

		public void SlideOutBatteryIcon(double duration = 0.0)
		{
			if (FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.BatteryIcon))
			{
				if (batteryIconPresenter == null)
				{
					batteryIconPresenter = new BatteryIconPresenter(map.CreateBatteryIcon());
				}

				batteryIconPresenter.SlideOut(duration);
			}
		}

		public void CancelAnimation()
		{
			mapExtension.CancelAnimation();
		}

		/// <summary>
		/// Pan and pinch get no behavior until EnablePanAndPinch sets both back to Zoom.
		/// </summary>
		public void DisablePanAndPinch()
		{
			mapExtension.ConfigureGesture(MapGesture.Pan, MapGestureBehavior.None);
			mapExtension.ConfigureGesture(MapGesture.Pinch, MapGestureBehavior.None);
		}

		public void EnablePanAndPinch()
		{
			mapExtension.ConfigureGesture(MapGesture.Pan, MapGestureBehavior.Zoom);
			mapExtension.ConfigureGesture(MapGesture.Pinch, MapGestureBehavior.Zoom);
		}

		public void ShowMyRoute()
		{
			mapExtension.ShowMyRoute(myRoute);
		}

		public void RemoveMyRoute()
		{
			mapExtension.HideMyRoute(myRoute);
		}

		public void ShowMyCommuteOverview(Nokia.CALTATO.ICommuteOverview commuteOverview)
		{
			mapExtension.ShowMyRouteCommuteOverview(commuteOverview);
		}

		/// <summary>
		/// Hides the overview by passing null to the same call that shows it.
		/// </summary>
		public void HideMyCommuteOverview()
		{
			mapExtension.ShowMyRouteCommuteOverview(null);
		}

		/// <summary>
		/// Both presenters are created in the constructor; the null checks only matter if that
		/// changes.
		/// </summary>
		public void StartInteractiveCompass()
		{
			if (compassButtonPresenter != null)
			{
				compassButtonPresenter.Start();
			}

			if (helicopterButtonPresenter != null)
			{
				helicopterButtonPresenter.Start();
			}
		}

		public void StopInteractiveCompass()
		{
			if (compassButtonPresenter != null)
			{
				compassButtonPresenter.Stop();
			}

			if (helicopterButtonPresenter != null)
			{
				helicopterButtonPresenter.Stop();
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Keeps loadedPoiCategories in step with the settings. With loaded {A,B} and settings
		/// {B,C}, B and C are shown, the list becomes {A,B,C}, A is hidden and removed, leaving
		/// {B,C}.
		/// </summary>
		private void SetPoiCategories()
		{
			if (loadedPoiCategories == null)
			{
				loadedPoiCategories = new System.Collections.Generic.List<Nokia.CALTATO.PoiCategory>();
			}

			foreach (PoiCategory category in mapSettings.POIs)
			{
				mapExtension.ShowPoiCategory(category, true);

				if (!loadedPoiCategories.Contains(category))
				{
					loadedPoiCategories.Add(category);
				}
			}

			// ToList is needed because Except is lazy over loadedPoiCategories, and removing from
			// that list while enumerating it would throw.
			var noLongerVisible = loadedPoiCategories.Except(mapSettings.POIs).ToList();
			foreach (PoiCategory categoryToRemove in noLongerVisible)
			{
				mapExtension.ShowPoiCategory(categoryToRemove, false);
				loadedPoiCategories.Remove(categoryToRemove);
			}
		}

		/// <summary>
		/// Stopping before starting makes the timer count a full interval from now instead of
		/// continuing an earlier countdown.
		/// </summary>
		private void RestartInteractionTimer()
		{
			interactionTimer.Stop();
			interactionTimer.Start();
		}
        public void ResetBatteryIconVerticalPositionOffset()
        {
            map.ResetBatteryIconVerticalPositionOffset();
        }
        private void ZoomIn()
		{
			double zoomLevel = ZoomLevel + ZOOM_SCALE_DELTA;

			SetZoomLevel(System.Math.Min(zoomLevel, MAX_ZOOM_LEVEL));
		}

		private void ZoomOut()
		{
			double zoomLevel = ZoomLevel - ZOOM_SCALE_DELTA;

			SetZoomLevel(System.Math.Max(zoomLevel, MIN_ZOOM_LEVEL));
		}

		/// <summary>
		/// Marks user interaction and restarts the guard, then sets zoom through the property so
		/// pitch follows.
		/// </summary>
		private void SetZoomLevel(double newZoomLevel)
		{
			HasUserInteraction = true;
			RestartInteractionTimer();
			ZoomLevel = newZoomLevel;

			if (UserZoomLevelChanged != null)
			{
				UserZoomLevelChanged(this, null);
			}
		}

		/// <summary>
		/// Reads a day or night color resource and copies its channels into the route's color type.
		/// </summary>
		private void SetMapRouteColor(bool isDayMode)
		{
			string key = isDayMode ? "UI_Route_Day_Color" : "UI_Route_Night_Color";
			var c = AppResources.Get<Color>(key);
			mapRoute.Color = new Windows.UI.Color() { A = c.A, B = c.B, G = c.G, R = c.R };
		}

		/// <summary>
		/// The raw control is disabled and gestures are configured on the extension, whose pan,
		/// tap, pinch and gesture-end events drive the handlers below.
		/// </summary>
		private void ConfigureGestures()
		{
			map.RawMapControl.IsEnabled = false;
			mapExtension.ConfigureGesture(MapGesture.Pan, MapGestureBehavior.Zoom);
			mapExtension.ConfigureGesture(MapGesture.DoubleTap, MapGestureBehavior.None);
			mapExtension.ConfigureGesture(MapGesture.DoubleFingerTap, MapGestureBehavior.Zoom);
			mapExtension.ConfigureGesture(MapGesture.Keyboard, MapGestureBehavior.None);

			mapExtension.MapPanTriggered += OnMapPanTriggered;
			mapExtension.MapTapTriggered += OnMapTapTriggered;
			mapExtension.MapPinchTriggered += OnMapPinchTriggered;
			mapExtension.MapGestureEnded += OnMapGestureEnded;
			mapExtension.UsingEnhancedGestures = true;
		}

		private void CreateBackToMyPosition()
		{
			IBackToMyPosition backToMyPosition = map.CreateBackToMyPosition();
			backToMyPositionPresenter = new BackToMyPositionPresenter(backToMyPosition);
			backToMyPositionPresenter.Tap += OnBackToMyPositionTapped;
		}

		/// <summary>
		/// Worked case: zoom 14 gives delta (14 - 13) / (15 - 13) = 0.5, so a perspective whose int
		/// value is 60 yields pitch 30. Zoom 12 yields 0 and zoom 16 yields the full 60.
		/// </summary>
		private double GetPitchForZoomLevel(double zoomLevel)
		{
			const double ZERO_PITCH = 0.0;
			double pitch;

			// Nokia.NMAA API has a big issue with pitch: whenever pitch is set, along other propertied, then it is not appliedh
			// in that change.Setting pitch separately works. There is no other workaorund for this... so we need to take care of
			// animation when these changes happen
			if (Force2DMode
				|| isTrafficHelicopterView
				|| (zoomLevel < PITCH_CHANGE_LOW_ZOOM_LEVEL_THRESHOLD))
			{
				// NMAA API has a big issue with pitch: whenever pitch is set, along other propertied, then it is not appliedh
				// in that change.Setting pitch separately works. Since Force2DMode needs to be tied to animations, the only way
				// to make this work is to set pitch to 0 whenever flag is set to true
				pitch = ZERO_PITCH;
			}
			else if (zoomLevel > PITCH_CHANGE_HIGH_ZOOM_LEVEL_THRESHOLD)
			{
				pitch = (int)PerspectiveAngle;
			}
			else
			{
				double delta = (zoomLevel - PITCH_CHANGE_LOW_ZOOM_LEVEL_THRESHOLD) / (PITCH_CHANGE_HIGH_ZOOM_LEVEL_THRESHOLD - PITCH_CHANGE_LOW_ZOOM_LEVEL_THRESHOLD);
				pitch = delta * (int)PerspectiveAngle;
			}

			return pitch;
		}

		#endregion



		#region Event handlers

		/// <summary>
		/// Converts the tap position to unsigned pixel coordinates for the hit test.
		/// </summary>
		private void OnMapTapTriggered(object sender, MapTapEventArgs e)
		{
			// In case of complex terrain, map might not know of some of the pois showed in the render.
			// This is why we might sometimes get no result from the SelectObjects method.
			Windows.Foundation.Point p = e.Position;
			var mapObjects = mapExtension.SelectObjects((uint)p.X, (uint)p.Y);
			if (Tap != null)
			{
				Tap(this, new Drive.FrameworkExtensions.EventArgs<System.Collections.Generic.IEnumerable<Nokia.CALTATO.IMapObject>>(mapObjects));
			}
		}

		/// <summary>
		/// Re-applies pitch for the current zoom and treats the pinch like a pan, so
		/// OnMapGestureEnded will raise PanningEnded for it. The guard timer is held until the
		/// gesture ends.
		/// </summary>
		private void OnMapPinchTriggered(object sender, MapPinchEventArgs e)
		{
			Pitch = (int)GetPitchForZoomLevel(ZoomLevel);
			HasUserInteraction = true;
			isPanning = true;
			interactionTimer.Stop();

			if (PinchStarted != null)
			{
				PinchStarted(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises PanningEnded only once per gesture, but always starts the guard timer so
		/// HasUserInteraction clears two seconds later.
		/// </summary>
		private void OnMapGestureEnded(object sender, System.EventArgs e)
		{
			if (isPanning)
			{
				isPanning = false;
				if (PanningEnded != null)
				{
					PanningEnded(this, System.EventArgs.Empty);
				}
			}
			interactionTimer.Start();
		}

		private void OnRawMapControlPitchChanged(object sender, MapPitchChangedEventArgs e)
		{
			if (PitchChanged != null)
			{
				PitchChanged(this, e);
			}
		}

		private void OnRawMapControlHeadingChanged(object sender, MapHeadingChangedEventArgs e)
		{
			if (HeadingChanged != null)
			{
				HeadingChanged(this, e);
			}
		}

		/// <summary>
		/// Only the first pan event of a gesture does anything; isPanning suppresses the rest until
		/// the gesture ends.
		/// </summary>
		private void OnMapPanTriggered(object sender, MapPanEventArgs e)
		{
			if (!isPanning)
			{
				HasUserInteraction = true;
				isPanning = true;
				interactionTimer.Stop();

				if (PanningStarted != null)
				{
					PanningStarted(this, System.EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Stops the timer so the flag is cleared once per quiet period rather than on every
		/// interval.
		/// </summary>
		private void OnInteractionGuardTimerTicked(object sender, System.EventArgs e)
		{
			interactionTimer.Stop();
			HasUserInteraction = false;
		}

		private void OnHasDaylightChanged(object sender, System.EventArgs e)
		{
			SetupColorScheme();
		}

		private void OnMapSettingsChanged(object sender, System.EventArgs e)
		{
			ApplySettings();
		}

		private void OnMapAnimationDone()
		{
			if (AnimationDone != null)
			{
				AnimationDone(this, System.EventArgs.Empty);
			}
		}

		private void OnBackToMyPositionTapped(object sender, System.Windows.Input.GestureEventArgs e)
		{
			if (BackToMyPositionTapped != null)
			{
				BackToMyPositionTapped(this, System.EventArgs.Empty);
			}
		}

		private void OnHelicopterViewButtonTapped(object sender, System.Windows.Input.GestureEventArgs e)
		{
			if (HelicopterViewTapped != null)
			{
				HelicopterViewTapped(this, e);
			}
		}

		private void OnZoomButtonsZoomIn(object sender, System.EventArgs e)
		{
			ZoomIn();
		}

		private void OnZoomButtonsZoomOut(object sender, System.EventArgs e)
		{
			ZoomOut();
		}

		#endregion



		#region Private fields

		private ISettingsStorageService settingsStorage;
		private IMapSettingsService mapSettings;
		private IDaylightInfoService daylightInfo;
		private Nokia.CALTATO.IMyRoute myRoute;
		private IRichMap map;
		/// <summary>
		/// The map extension: target of all camera, object, gesture and scheme calls; disposed in
		/// Terminate.
		/// </summary>
		private Nokia.CALTATO.MapExtensionWithGestures mapExtension;
		private System.Windows.Threading.DispatcherTimer interactionTimer;
		/// <summary>
		/// The most recently added route, recolored on scheme changes.
		/// </summary>
		private Nokia.CALTATO.IMapRoute mapRoute;
		private Perspective perspective;
		private IBackToMyPositionPresenter backToMyPositionPresenter;
		private ICompassButtonPresenter compassButtonPresenter;
		private ISimpleImageButtonPresenter helicopterButtonPresenter;
		private IBatteryIconPresenter batteryIconPresenter;
		private ZoomButtonsPresenter zoomButtonsPresenter;

		/// <summary>
		/// Categories currently shown on the map, created on first SetPoiCategories call.
		/// </summary>
		private System.Collections.Generic.List<Nokia.CALTATO.PoiCategory> loadedPoiCategories;
		/// <summary>
		/// Set by the first pan or any pinch, cleared by gesture end; keeps PanningStarted and
		/// PanningEnded paired.
		/// </summary>
		private bool isPanning;
		private bool isTrafficHelicopterView;

		private TrafficPresenter trafficPresenter;

		#endregion

		#region Workarounds

		// Workaround for a map fault:
		// "Map: Color scheme changed after execution of a method and reset of a property value
		//  Steps to reproduce: 
		//  1. Set properties of nokia MapExtension object
		//  2. Execute any of method MoveTo() or ZoomToRect()
		//  3. Reset one or several properties of nokia MapExtension object
		//  4. See a map color scheme is reseted and looks differently in comparison to stéep3."
		//  
		//  Reseting the map scheme, seems not to work as expected, since it only corrects the color 
		//  when a map interaction such as pan or zoom is initiated.
		void ApplyMapSchemeWorkaround()
		{
			// First execution on the next UI thread tick
			Deferred.Execute(SetupColorScheme, 0);

			// Second execution which, we might not see due to map rendering, but might solve problems with render not updating properly.
			Deferred.Execute(SetupColorScheme, 250);
		}

		/// <summary>
		/// Returns true if any object in the list has the given type, false for an empty list.
		/// </summary>
		bool MapObjectContainsType(System.Collections.Generic.IList<IMapObject> mapObjects, MapObjectType type)
		{
			return mapObjects.Any(o => o.MapObjectType == type);
		}
		#endregion
	}
}
