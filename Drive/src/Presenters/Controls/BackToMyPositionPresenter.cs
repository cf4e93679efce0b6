/*
 * Keeps a back-to-my-position control in step with the device position, the map view and the
 * display settings. Start must run first: it takes the map presenter and the shared services from
 * ApplicationContext, pushes the current location-enabled, day-mode and GPS flags plus distance
 * and direction into the control, and then subscribes to change events. Position and map-center
 * changes recompute the distance from the map center to the device and the arrow angle toward the
 * device, while the other events refresh single flags. Stop removes the handlers, and Tap lets
 * callers listen on the control itself.
 */
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using System;
using System.Device.Location;
using System.Windows;

namespace Drive.Presenters.Controls
{
    public class BackToMyPositionPresenter : IBackToMyPositionPresenter
    {
        private IBackToMyPosition backToMyPosition;
        private IRichMapPresenter richMapPresenter;
        private IPositioningService positioning;
        private IDaylightInfoService daylightInfo;
        private IAppSettingsService appSettings;
        private IMapSettingsService mapSettings;

        public BackToMyPositionPresenter(IBackToMyPosition control)
        {
            backToMyPosition = control;
        }

        public void Start(IRichMapPresenter mapPresenter)
        {
            richMapPresenter = mapPresenter;
            positioning = ApplicationContext.Services.Positioning;
            daylightInfo = ApplicationContext.Services.DaylightInfo;
            appSettings = ApplicationContext.Services.AppSettings;
            mapSettings = ApplicationContext.Services.MapSettings;

            backToMyPosition.IsLocationEnabled = appSettings.LocationEnabled;
            backToMyPosition.IsDayMode = mapSettings.DayMode;
            // HasGps needs both a ready GPS and a known fix. The same expression is recomputed on
            // position changes and on status changes.
            backToMyPosition.HasGps = positioning.GpsReady && positioning.Position != null;
            UpdateValues();

            SubscribleToEvents();
        }

        public void Stop()
        {
            UnSubscribleFromEvents();
        }

        public void SlideIn(double duration)
        {
            backToMyPosition.SlideIn(duration);
        }

        public void SlideOut(double duration)
        {
            backToMyPosition.SlideOut(duration);
        }

        private void SubscribleToEvents()
        {
            // Removing the handlers first keeps a repeated Start from attaching a second copy of
            // each handler to the same sources.
            UnSubscribleFromEvents();
            positioning.PositionChanged += OnPositionChanged;
            richMapPresenter.CenterChanged += OnMapCenterChanged;
            daylightInfo.HasDaylightChanged += OnHasDaylightChanged;
            appSettings.LocationEnabledChanged += OnLocationEnabledChanged;
            mapSettings.MapSettingsChanged += OnMapSettingsChanged;
            positioning.StatusChanged += OnGpsStatusChanged;
        }

        private void UnSubscribleFromEvents()
        {
            // Before Start the service fields are still null, so a Stop called first does nothing
            // instead of throwing.
            if (positioning != null)
            {
                positioning.PositionChanged -= OnPositionChanged;
                richMapPresenter.CenterChanged -= OnMapCenterChanged;
                daylightInfo.HasDaylightChanged -= OnHasDaylightChanged;
                appSettings.LocationEnabledChanged -= OnLocationEnabledChanged;
                mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
                positioning.StatusChanged -= OnGpsStatusChanged;
            }
        }

        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            backToMyPosition.HasGps = positioning.GpsReady && positioning.Position != null;
            UpdateValues();
        }

        private void OnMapCenterChanged(object sender, Microsoft.Phone.Maps.Controls.MapCenterChangedEventArgs e)
        {
            UpdateValues();
        }

        private void OnHasDaylightChanged(object sender, EventArgs e)
        {
            backToMyPosition.IsDayMode = mapSettings.DayMode;
        }

        private void OnLocationEnabledChanged(object sender, EventArgs e)
        {
            backToMyPosition.IsLocationEnabled = appSettings.LocationEnabled;
        }

        private void OnMapSettingsChanged(object sender, EventArgs e)
        {
            backToMyPosition.IsDayMode = mapSettings.DayMode;
        }

        private void OnGpsStatusChanged(object sender, EventArgs<Nokia.CALTATO.PositioningStatus> e)
        {
            backToMyPosition.HasGps = positioning.GpsReady && positioning.Position != null;
        }

        /// <summary>
        /// Handlers are attached straight to the control, so they receive the control as sender,
        /// not this presenter.
        /// </summary>
        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap
        {
            add { backToMyPosition.Tap += value; }
            remove { backToMyPosition.Tap -= value; }
        }

        private void UpdateValues()
        {
            GeoCoordinate mapCenter = richMapPresenter.Center;
            GeoCoordinate currentPosition = positioning.Position;

            UpdateDistanceAndUnit(mapCenter, currentPosition);
            UpdateDirection(currentPosition);
        }

        private void UpdateDistanceAndUnit(GeoCoordinate mapCenter, GeoCoordinate currentPosition)
        {
            // When either coordinate is unknown, the control keeps its previous distance and unit.
            if ((mapCenter != null) && (currentPosition != null))
            {
                double meters = mapCenter.GetDistanceTo(currentPosition);
                GenericMeasure distanceMeasure = DistanceHelper.GetReadableDistanceMeasure(meters, ApplicationContext.Services.AppSettings.Unit);
                backToMyPosition.Distance = distanceMeasure.Value;
                backToMyPosition.Unit = distanceMeasure.Unit;
            }
        }

        private void UpdateDirection(GeoCoordinate currentPosition)
        {
            if (currentPosition != null)
            {
                Windows.Foundation.Point currentPoint = richMapPresenter.GeoToPixel(Utils.GeoHelper.ToNMAACoordinates(currentPosition));
                double buttonRadius = 37d;
                // The reference point is 37 pixels in from the left and bottom edges of the map
                // viewport. Screen Y grows downward, so the Y difference below is taken the other
                // way round to make upward positive.
                Point center = new Point(buttonRadius, richMapPresenter.Viewport.Height - buttonRadius);
                double y2y1 = center.Y - currentPoint.Y;
                double x2x1 = currentPoint.X - center.X;
                // The angle is in degrees and truncated to int. Straight above gives dx 0, and
                // atan(+∞) = 90°, so the angle is 0. Straight right gives atan(0) - 90 = -90.
                // Straight below gives -180.
                int angle = (int)((Math.Atan(y2y1 / x2x1) - (Math.PI / 2.0)) * (180 / Math.PI));
                // Atan only covers right-hand directions, so left-hand ones are shifted by 180.
                // For example, straight left gives -90 + 180 = 90.
                if (x2x1 < 0)
                {
                    angle = 180 + angle;
                }
                backToMyPosition.Angle = angle;
            }
        }
    }
}
