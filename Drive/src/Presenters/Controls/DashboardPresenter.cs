using System;
using System.Device.Location;
using System.Windows.Input;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Fills the navigation dashboard: speed and speed limit from positioning, distance and time from
    /// guidance as the guidance settings choose them (while not guiding: the elapsed distance and time).
    /// Holding a field opens its settings.
    /// </summary>
    public class DashboardPresenter : IDashboardPresenter
    {
        private readonly IDashboard dashboard;
        private IPositioningService positioning;
        private IGuidanceService guidance;
        private IGuidanceSettingsService guidanceSettings;
        private IAppSettingsService appSettings;
        private ITrafficSettingsService trafficSettings;
        private bool running;

        public event EventHandler<GestureEventArgs> OpenSpeedSettings;
        public event EventHandler<GestureEventArgs> OpenDistanceSettings;
        public event EventHandler<GestureEventArgs> OpenTimeSettings;

        public DashboardPresenter(IDashboard dashboard)
        {
            this.dashboard = dashboard;
            dashboard.SpeedHold += (s, e) => Raise(OpenSpeedSettings, e);
            dashboard.DistanceHold += (s, e) => Raise(OpenDistanceSettings, e);
            dashboard.TimeHold += (s, e) => Raise(OpenTimeSettings, e);
        }

        public bool IsGuidanceMode { private get; set; }

        public void Start()
        {
            positioning = ApplicationContext.Services.Positioning;
            guidance = ApplicationContext.Services.Guidance;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            appSettings = ApplicationContext.Services.AppSettings;
            trafficSettings = ApplicationContext.Services.TrafficSettings;
            Resume();
        }

        public void Resume()
        {
            if (running || positioning == null)
                return;
            running = true;
            positioning.PositionChanged += OnPositionChanged;
            Update();
        }

        public void Pause()
        {
            if (!running)
                return;
            running = false;
            positioning.PositionChanged -= OnPositionChanged;
        }

        public void Terminate()
        {
            Pause();
        }

        public void Update()
        {
            if (positioning == null)
                return;
            bool metric = appSettings.IsMetric;
            GeoCoordinate position = positioning.Position;
            dashboard.IsUs = appSettings.Unit == UnitSystem.ImperialUS;
            dashboard.Speed = MeasureHelper.GetReadableSpeedMeasure(position == null || double.IsNaN(position.Speed) ? -1 : position.Speed, metric);
            dashboard.SpeedLimit = MeasureHelper.GetReadableSpeedLimit(positioning.SpeedLimit, metric);
            dashboard.IsOverSpeeding = guidance.IsOverspeeding;

            GenericMeasure distance, time;
            if (IsGuidanceMode && guidanceSettings.DistanceDashboardMeasure == DashboardMeasureTypes.DistanceToDestination)
                distance = MeasureHelper.GetReadableDistanceToDestination(guidance.DestinationDistance, appSettings.Unit);
            else
                distance = MeasureHelper.GetReadableElapsedDistance(guidance.ElapsedDistance, appSettings.Unit);

            if (!IsGuidanceMode)
                time = MeasureHelper.GetReadableElapsedTime(guidance.ElapsedTime);
            else if (guidanceSettings.TimeDashboardMeasure == DashboardMeasureTypes.TimeOfArrival)
                time = MeasureHelper.GetReadableTimeOfArrival(guidance.TimeToArrival, true);
            else
                time = TimeHelper.GetReadableMeasure(guidance.TimeToArrival, false);

            dashboard.DistanceMeasure = distance;
            dashboard.SetTimeMeasure(time, guidance.Delay, guidance.TrafficState, trafficSettings.TrafficEnabled, !appSettings.Online);
        }

        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            Update();
        }

        private void Raise(EventHandler<GestureEventArgs> handler, GestureEventArgs e)
        {
            if (handler != null)
                handler(this, e);
        }
    }
}
