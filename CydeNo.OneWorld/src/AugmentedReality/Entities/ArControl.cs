using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CydeNo.OneWorld.AugmentedReality.Services;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    /// <summary>
    /// The AR experience over a map: steps through its statuses from the flat map into the camera
    /// view and back, and drives the camera and sensors (CoreControl) and the item layout
    /// (LayoutControl) on the way.
    /// </summary>
    internal class ArControl : UserControl
    {
        private ArContext context;

        public ArControl()
        {
            this.LayoutControl = new ArLayoutControl();
            this.Tap += this.OnTap;
        }

        /// <summary>
        /// Statuses of the experience; MapAr shows the map with the radar, DirectAr the camera view.
        /// </summary>
        public enum Status
        {
            Stopped,
            StartingNoAnimation,
            StartingWithAnimation,
            ClippingMap,
            MapAr,
            DirectAr,
            BulletTimeAr,
            Stopping
        }

        public delegate void StatusChangeHandler(Status from, Status to);

        /// <summary>
        /// Raised before the status changes; ControlStatus still holds the old status.
        /// </summary>
        public event StatusChangeHandler StatusChanging;

        public event StatusChangeHandler StatusChanged;

        /// <summary>
        /// Raised when the map shown in MapAr is tapped.
        /// </summary>
        public event EventHandler<GestureEventArgs> ArMapTapped;

        public event EventHandler<MapZoomLevelChangedEventArgs> ArMapTargetZoomLevelChanged;

        public Status ControlStatus { get; private set; }

        public ArCoreControl CoreControl { get; private set; }

        public ArLayoutControl LayoutControl { get; private set; }

        public Utils.Orientation Orientation { get; set; }

        /// <summary>
        /// Whether the map goes back to heading-up when the experience stops.
        /// </summary>
        public bool KeepHeadingOnExit { get; set; }

        /// <summary>
        /// Whether the experience may change the map's view.
        /// </summary>
        public bool IsMapOwned { get; set; }

        /// <summary>
        /// While set, content visibility changes wait for UnlockContentVisibility.
        /// </summary>
        public bool IsContentVisibilityLocked { get; set; }

        public bool IsTexturesUpdateSuspended { get; set; }

        /// <summary>
        /// Where the viewer stood when bullet time began.
        /// </summary>
        public GeoCoordinate BulletTimeLocation { get; private set; }

        /// <summary>
        /// The map heading when bullet time began.
        /// </summary>
        public double BulletTimeMeasure { get; private set; }

        /// <summary>
        /// The AR items at a point of the camera view, nearest first.
        /// </summary>
        public IList<IMarker> GetObjectsAt(Point point)
        {
            return this.LayoutControl.GetObjectsAt(this.context, point, this.Orientation);
        }

        protected void Init(ArContext arContext, Utils.Orientation orientation)
        {
            this.context = arContext;
            this.Orientation = orientation;
            if (this.CoreControl == null)
            {
                this.CoreControl = new ArCoreControl(arContext.Settings, arContext.Map.LocationSource, arContext.Map.CompassService);
            }
        }

        protected void Uninit()
        {
            if (this.CoreControl != null)
            {
                this.CoreControl.StopSensors(Sensors.Sensor.All);
            }
        }

        /// <summary>
        /// Starts the experience: the sensors and camera start and the view moves into the camera
        /// view, through the map clipping when animated.
        /// </summary>
        protected void Start(bool animate)
        {
            this.ChangeStatus(animate ? Status.StartingWithAnimation : Status.StartingNoAnimation);
            this.CoreControl.StartSensors(Sensors.Sensor.All, true);
            var map = this.context.Map;
            map.ZoomLevelChanged += this.OnMapZoomLevelChanged;
            map.ViewChanged += this.OnMapViewChanged;
            if (!animate)
            {
                this.ChangeStatus(Status.DirectAr);
                return;
            }

            this.ChangeStatus(Status.ClippingMap);
            this.Dispatcher.BeginInvoke(() =>
            {
                if (this.ControlStatus == Status.ClippingMap)
                {
                    this.ChangeStatus(Status.DirectAr);
                }
            });
        }

        /// <summary>
        /// Stops with the closing animation: the experience reports Stopped once it has played.
        /// </summary>
        protected void BeginStop()
        {
            this.ChangeStatus(Status.Stopping);
            this.Dispatcher.BeginInvoke(() =>
            {
                if (this.ControlStatus == Status.Stopping)
                {
                    this.Stop();
                }
            });
        }

        protected void Stop()
        {
            if (this.ControlStatus == Status.Stopped)
            {
                return;
            }

            this.LayoutControl.Stop();
            this.CoreControl.StopSensors(Sensors.Sensor.All);
            if (this.context != null && this.context.Map != null)
            {
                this.context.Map.ZoomLevelChanged -= this.OnMapZoomLevelChanged;
                this.context.Map.ViewChanged -= this.OnMapViewChanged;
            }

            this.ChangeStatus(Status.Stopped);
        }

        protected void ExitBulletTime()
        {
            if (this.ControlStatus != Status.BulletTimeAr)
            {
                return;
            }

            this.ChangeStatus(Status.DirectAr);
            this.CoreControl.ResumeSensors(Sensors.Sensor.All, true);
        }

        /// <summary>
        /// Lays the items out again after the experience was in the background.
        /// </summary>
        protected void RestoreArLayout()
        {
            this.LayoutControl.Update(this.context, this.Orientation);
        }

        protected void StartArLayout(bool animate)
        {
            this.LayoutControl.Start(this.context, this.Orientation);
        }

        protected void StopArLayout(bool animate)
        {
            this.LayoutControl.Stop();
        }

        protected void ResizeControl(Size size)
        {
            this.Width = size.Width;
            this.Height = size.Height;
            this.LayoutControl.Update(this.context, this.Orientation);
        }

        /// <summary>
        /// The flat map shows through a round mask that fits the shorter side of the screen in the
        /// given orientation.
        /// </summary>
        protected double FlatMapMaskXRadius(double width, double height, Utils.Orientation orientation)
        {
            return (Utils.IsPortraitOrientation(orientation) ? width : height) / 2;
        }

        protected double FlatMapMaskYRadius(double width, double height, Utils.Orientation orientation)
        {
            return this.FlatMapMaskXRadius(width, height, orientation);
        }

        protected void ToggleContentVisibility(bool visible)
        {
            this.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected virtual void OnBulletTimeStarted()
        {
        }

        protected virtual void OnBulletTimeFailed()
        {
        }

        protected virtual void UnlockContentVisibility()
        {
            this.IsContentVisibilityLocked = false;
        }

        private void ChangeStatus(Status to)
        {
            var from = this.ControlStatus;
            if (from == to)
            {
                return;
            }

            var changing = this.StatusChanging;
            if (changing != null)
            {
                changing(from, to);
            }

            this.ControlStatus = to;
            var changed = this.StatusChanged;
            if (changed != null)
            {
                changed(from, to);
            }
        }

        /// <summary>
        /// A tap on the camera view picks the nearest item there; a tap on the map in MapAr goes to
        /// ArMapTapped.
        /// </summary>
        private void OnTap(object sender, GestureEventArgs e)
        {
            if (this.ControlStatus == Status.MapAr)
            {
                var handler = this.ArMapTapped;
                if (handler != null)
                {
                    handler(this, e);
                }

                return;
            }

            if (this.ControlStatus == Status.DirectAr)
            {
                var items = this.GetObjectsAt(e.GetPosition(this));
                if (items.Count > 0)
                {
                    this.LayoutControl.OnItemTapped(items[0]);
                }
            }
        }

        private void OnMapZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs args)
        {
            var handler = this.ArMapTargetZoomLevelChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnMapViewChanged(object sender, MapViewChangedEventArgs args)
        {
            this.LayoutControl.Update(this.context, this.Orientation);
        }
    }
}
