/*
 * Turns a held press on the map into a picked position. A press that stays within a small radius
 * starts a short timer, and when it ticks a halo grows over the pressed spot. Once the halo
 * reaches its maximum scale the pin appears, and a release then reports the pick. If the finger is
 * still down when the halo finishes, the pin drops and the pick is reported when the drop ends.
 * Drifting beyond the radius or lifting early stops the timer and the halo without a pick. The
 * flags isActive, isHaloAnimating, isPoiAnimating and listenForRelease are shared by all handlers
 * and track which phase the press is in.
 */
#region Using Directives

using System;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Nokia.CALTATO;

using Windows.Devices.Geolocation;
using Microsoft.Phone.Maps.Controls;

using Drive.Controls.Interfaces;
using Drive.Entities.MyRoute;
using Drive.Utils;
using System.Windows.Threading;
using Drive.Controls;
using Drive.Services.Interfaces;
using Drive.FrameworkExtensions;

#endregion

namespace Drive.Presenters.Controls
{
	public class PickFromMapVisualPresenter : IPickFromMapVisualPresenter
	{
          /// <summary>
          /// 125 ms the press must wait before the halo begins.
          /// </summary>
          private const double START_TIME_MS = 0.125d * 1000;
		/// <summary>
		/// The halo grows from 0 to halo.MaxSize over one second, and its completion triggers the
		/// pin drop.
		/// </summary>
		private const double HOLD_TIME_MS = 1 * 1000;
		private const double POI_DROP_TIME_MS = 0.5 * 1000;
          /// <summary>
          /// A zero delay, but the drop is still scheduled through Deferred rather than started
          /// inline.
          /// </summary>
          private const int POI_DROP_WAIT_TIME_MS = 0 * 1000;
          /// <summary>
          /// Wait after a pick is reported before StopPoiDropAnimation runs.
          /// </summary>
          private const int POI_REMOVAL_TIMEOUT_MS = 500;
          /// <summary>
          /// How far a touch may move from the press point before the press is cancelled.
          /// </summary>
          private const double TOUCH_RADIUS_TRESHOLD = 5;
		private const bool WAIT_FOR_FINGER_REMOVAL = false;

          public event EventHandler<PickFromMapEventArgs> PickedFromMap;

          /// <summary>
          /// When true, the pin stays visible after a pick, and only ResetPoi hides it.
          /// </summary>
          public bool HidePoiManually { get; set; }

		private Drive.Controls.Interfaces.IRichMap map;
          private IMapSettingsService mapSettings;
		private MapExtensionWithGestures mapExtension;
		private Halo halo;
          private PickFromMapPoi poi;
		private Storyboard haloStoryboard;
		private DoubleAnimation haloAnimation;
		private Storyboard poiDropStoryboard;
		private DoubleAnimation poiDropAnimation;
		private DispatcherTimer manipulationStartedTimer;
		private IGeoCoordinates position;
		private bool isHaloAnimating = false;
		private bool isPoiAnimating = false;
		private bool listenForRelease = false;
		private bool isActive = false;
		/// <summary>
		/// The single pending deferred action, either the drop start or the pin removal; each new
		/// schedule cancels the one before it.
		/// </summary>
		private Deferred deferred;
		/// <summary>
		/// Screen point where the current press began; it is also reported as TouchPoint.
		/// </summary>
		private System.Windows.Point centerPoint;
		private System.Windows.Point manipulationCenterPoint;
          private CultureInfo defaultCulture = new CultureInfo("en-GB");

          #region Public API

		public PickFromMapVisualPresenter(Drive.Controls.Interfaces.IRichMap map)
		{
			this.map = map;
             mapSettings = ApplicationContext.Services.MapSettings;

			halo = new Halo();
               poi = new PickFromMapPoi();

			mapExtension = map.MapExtension;
               // Both icons are added once here and reused for every press, with only their
               // visibility and location changing.
               mapExtension.AddMapObject(halo.Icon);
               mapExtension.AddMapObject(poi.Icon);

			SetupHaloAnimation();
			SetupPoiDropAnimation();
               SetupTimers();
          }

		public void Start()
		{
			GetTouchTopLimit();

			// Calling Stop first keeps a repeated Start from subscribing twice, and it also clears
			// any running timer and halo.
			Stop();
			mapExtension.TouchFrameOnMapReported += OnTouchFrameOnMapReported;
			map.RawMapControl.PitchChanged += OnMapPitchChanged;
               mapSettings.MapSettingsChanged += OnMapSettingsChanged;
               halo.MaxScaleReached += OnHaloMaxScaleReached;
			map.MapTouchEnded += OnMapTouchEnded;
			map.MapTouchStarted += OnMapTouchStarted;
               map.MapManipulationStarted += OnMapManipulationStarted;
			map.MapManipulationDelta += OnMapManipulationDelta;
		}

		public void Stop()
		{
			mapExtension.TouchFrameOnMapReported -= OnTouchFrameOnMapReported;
               map.RawMapControl.PitchChanged -= OnMapPitchChanged;
			mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
               halo.MaxScaleReached -= OnHaloMaxScaleReached;
               map.MapTouchEnded -= OnMapTouchEnded;
			map.MapTouchStarted -= OnMapTouchStarted;
			map.MapManipulationStarted -= OnMapManipulationStarted;
			map.MapManipulationDelta -= OnMapManipulationDelta;

			StopTimers();
		}

		public void Terminate()
		{
			// These handlers are detached before halo and poi are set to null, so a late Tick or
			// Completed cannot touch them.
			manipulationStartedTimer.Tick -= OnManipulationStartedTimerTicked;
			poiDropStoryboard.Completed -= OnPoiDropStoryboardCompleted;
               haloStoryboard.Completed -= OnStoryboardHaloCompleted;

			Stop();
			manipulationStartedTimer.Stop();
			haloStoryboard.Stop();
			poiDropStoryboard.Stop();

			if (deferred != null)
			{
				deferred.Cancel();
                    deferred = null;
			}

			halo = null;
               poi = null;
		}

		public void ResetPoi()
		{
               // Does nothing after Terminate, because poi is null by then.
               if (poi != null && poi.Icon != null)
               {
                    poi.Icon.Visible = false;
			poi.Reset();
			poiDropStoryboard.Stop();
               }
          }

		#endregion Public API

		#region Event Handlers

		private void OnMapTouchStarted(object sender, MouseEventArgs e)
		{
			// Touch frames are processed only after a touch starts on the map; Deactivate clears
			// the flag again.
			isActive = true;
		}

		private void OnMapTouchEnded(object sender, MouseEventArgs e)
		{
			// Every release stops the timer and the halo. The pick is reported here only if the
			// pin has already appeared and no drop is running; a release before max scale cancels
			// without a pick.
			StopTimers();

			if (listenForRelease && !isPoiAnimating)
			{
				listenForRelease = false;
				FirePickedFromMap();
			}
			else
			{
				listenForRelease = false;
			}
		}

		private void OnMapManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
		{
			manipulationCenterPoint = e.ManipulationOrigin;
		}

		private void OnMapManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
		{
			var touchPoint = e.ManipulationOrigin;

			GetTouchTopLimit();

               // A pan that moves beyond the radius from its manipulation origin cancels the
               // press.
               var isInCircle = touchPoint.IsInRangeOfRadius(manipulationCenterPoint, TOUCH_RADIUS_TRESHOLD);
			if (!isInCircle)
			{
				Deactivate();
			}
		}

		private void OnManipulationStartedTimerTicked(object sender, EventArgs e)
		{
			manipulationStartedTimer.Stop();
			
			// Both the halo and the pin go to the geo point taken when the press began, not to
			// where the finger is now.
			IGeoCoordinates geoCoordinates = GeoHelper.CloneGeoCoordinates(position);
			halo.Icon.Location = geoCoordinates;
               poi.Icon.Location = geoCoordinates;

			BeginHaloAnimation();
		}

		private void OnMapSettingsChanged(object sender, EventArgs e)
		{
			GetTouchTopLimit();
		}

		private void OnTouchFrameOnMapReported(object sender, TouchFrameOnMapEventArgs e)
		{
			if (!isActive)
			{
				return;
			}

               var touchPoint = e.TouchPoints[0].Position;
               var touchTopLimit = GetTouchTopLimit();

               var isInCircle = touchPoint.IsInRangeOfRadius(centerPoint, TOUCH_RADIUS_TRESHOLD);
               // Each frame handled while active cancels any running map animation.
               mapExtension.CancelAnimation();
			// A frame outside the radius clears isActive, so later frames are ignored until the
			// next touch start. The checks below still run for this frame.
			if (!isInCircle)
			{
				Deactivate();
			}

			// A new press starts only for a single touch at a new point below the touch top limit,
			// and only while no timer, halo or waiting pin is active.
			if (e.TouchPoints.Count == 1 &&
				centerPoint != touchPoint &&
				touchPoint.Y > touchTopLimit &&
                    !isHaloAnimating &&
                    manipulationStartedTimer.IsEnabled == false && 
                    !listenForRelease)
			{
				centerPoint = touchPoint;
                    // The pixel point is converted to geo once, here, and that is the position
                    // reported later.
                    position = mapExtension.PixelToGeo(new Windows.Foundation.Point { X = centerPoint.X, Y = centerPoint.Y });
                    manipulationStartedTimer.Start();
               }
          }

		/// <summary>
		/// The pin shows while the halo is still growing, and a release from now until the halo
		/// completes reports the pick at once.
		/// </summary>
		private void OnHaloMaxScaleReached(object sender, EventArgs e)
		{
               poi.Icon.Visible = true;
			listenForRelease = true;
		}

		private void OnStoryboardHaloCompleted(object sender, EventArgs e)
		{
			// A halo stopped by a release or a pan ends the press; a late Completed starts no drop.
			if (!isHaloAnimating)
			{
				return;
			}

			// StopTimers clears isHaloAnimating and hides the halo before the pin drops.
			StopTimers();
			
			// From here the drop reports the pick, not a release.
			listenForRelease = false;
			isPoiAnimating = true;

			if (deferred != null)
			{
				deferred.Cancel();
			}

			deferred = Deferred.Execute(BeginPoiDropAnimation, POI_DROP_WAIT_TIME_MS);
		}

		private void OnPoiDropStoryboardCompleted(object sender, EventArgs e)
		{
			// The pick is reported only for a drop started by halo completion, since a release
			// sets isPoiAnimating false.
			if (!listenForRelease &&
                    isPoiAnimating)
               {
                    FirePickedFromMap();
			}

			isPoiAnimating = false;
		}

		private void OnMapPitchChanged(object sender, MapPitchChangedEventArgs e)
		{
			halo.MapPitch = map.Pitch;
		}

		#endregion

		#region Animations

		private void Deactivate()
		{
			StopTimers();

               isActive = false;
		}

		/// <summary>
		/// Sends a copy of position and the press point, then schedules the pin removal, which
		/// replaces any pending drop.
		/// </summary>
		private void FirePickedFromMap()
		{
               if (PickedFromMap != null)
               {
                    PickedFromMap(this, new PickFromMapEventArgs { Position = GeoHelper.CloneGeoCoordinates(position), TouchPoint = centerPoint });
			}

			if (deferred != null)
			{
				deferred.Cancel();
			}
			deferred = Deferred.Execute(StopPoiDropAnimation, POI_REMOVAL_TIMEOUT_MS);
		}

		/// <summary>
		/// Gives the screen Y at or above which presses are ignored. The pitch is divided by 100;
		/// below 1 the limit is the horizon Y plus half of halo.MaxSize over the scale factor,
		/// scaled by that value. Otherwise the limit is 0. Example: a pitch of 0 gives exactly the
		/// horizon Y.
		/// </summary>
		private double GetTouchTopLimit()
		{
			var currentPitch = ((map.Pitch != 100 ? map.Pitch : 100)) / 100;
			var pitchMultiplier = halo.MaxSize/ ScreenResolutionHelper.ScaleFactor / 2 * currentPitch;
               var touchTopLimit = pitchMultiplier + mapExtension.HorizonYCoordinate;
               if (currentPitch < 1)
               {
                    return touchTopLimit;
               }
               else
               {
                    return 0;
               }
		}

		private void SetupTimers()
		{
			manipulationStartedTimer = new DispatcherTimer();
			manipulationStartedTimer.Interval = TimeSpan.FromMilliseconds(START_TIME_MS);
               manipulationStartedTimer.Tick += OnManipulationStartedTimerTicked;
		}

          private void StopTimers()
          {
               manipulationStartedTimer.Stop();
               // Stopping the timers also ends the halo and hides it.
               StopHaloAnimation();
          }

          private void SetupHaloAnimation()
		{
               var haloDuration = TimeSpan.FromMilliseconds(HOLD_TIME_MS);

			haloAnimation = new DoubleAnimation
			{
				Duration = haloDuration,
				From = 0,
				To = halo.MaxSize
			};

			haloStoryboard = new Storyboard
			{
				Duration = haloDuration,
				Children = 
				{
					haloAnimation
				}
			};

               haloStoryboard.Completed += OnStoryboardHaloCompleted;
			Storyboard.SetTarget(haloAnimation, halo);
			// The animation drives the halo's radius.
			Storyboard.SetTargetProperty(haloAnimation, new PropertyPath(Halo.RadiusProperty));
		}

		private void SetupPoiDropAnimation()
		{
               var poiDropDuration = TimeSpan.FromMilliseconds(POI_DROP_TIME_MS);

			poiDropAnimation = new DoubleAnimation
			{
                    Duration = poiDropDuration,
                    From = poi.StartYAnchorPoint,
                    To = poi.EndYAnchorPoint
               };
               // Ease-out makes the pin move fast at first and then settle.
               QuarticEase quarticEase = new QuarticEase();
               quarticEase.EasingMode = EasingMode.EaseOut;
               poiDropAnimation.EasingFunction = quarticEase;

			poiDropStoryboard = new Storyboard
			{
				Duration = poiDropDuration,
				Children = 
				{
					poiDropAnimation
				}
			};

               poiDropStoryboard.Completed += OnPoiDropStoryboardCompleted;
			Storyboard.SetTarget(poiDropAnimation, poi);
               // The pin's Y anchor moves from its start value to its end value, so the pin
               // appears to fall onto the spot.
               Storyboard.SetTargetProperty(poiDropAnimation, new PropertyPath(PickFromMapPoi.YAnchorPointProperty));
		}

		private void BeginHaloAnimation()
		{
               ResetPoi();
			isHaloAnimating = true;
			halo.Reset();
			halo.Icon.Visible = true;
			poi.Icon.Visible = false;
               // A pitch of zero or less is passed to the halo as 100.
               halo.MapPitch = map.Pitch > 0 ? map.Pitch : 100;
			haloStoryboard.Begin();
		}

		private void StopHaloAnimation()
		{
			isHaloAnimating = false;
			halo.Icon.Visible = false;
			halo.Reset();
			haloStoryboard.Stop();
		}

		private void BeginPoiDropAnimation()
		{
			poi.Reset();
               poi.Icon.Visible = true;
               poiDropStoryboard.Begin();
		}

		private void StopPoiDropAnimation()
		{
			// Clearing both flags ends the pick, so the next press can start.
			isPoiAnimating = false;
               if (!HidePoiManually)
               {
                    ResetPoi();
			}
			listenForRelease = false;
		}

		private void ReattachMapIcon()
		{
               mapExtension.RemoveMapObject(halo.Icon);
               mapExtension.RemoveMapObject(poi.Icon);

               mapExtension.AddMapObject(halo.Icon);
               mapExtension.AddMapObject(poi.Icon);
		}

		#endregion
	}
}
