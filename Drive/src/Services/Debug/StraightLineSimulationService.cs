/*
 * Debug simulator that feeds the map engine's positioning a straight-line trip. Move derives a
 * step count and step length from distance and speed, switches the sensors into simulation mode
 * and feeds the start point. A one-second DispatcherTimer then feeds one step per tick along a
 * fixed bearing. After the last step it keeps feeding the final point with speed 0 until Stop
 * turns simulation off.
 */
using System;
using System.Windows.Threading;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Services.Debug
{
    public class StraightLineSimulationService
    {
        private const double GPS_POSITION_CHANGE_TIME_MS = 1000;

        private DispatcherTimer timer;
        private IGeoCoordinates currentPosition;
        private double stepDistance;
        private double stepAngle;
        private int speedMps;
        private int totalStepCount;
        private int currentStepIndex;

        public bool Running { get; private set; }

        private StraightLineSimulationService()
        {
            this.timer = new DispatcherTimer();
            this.timer.Tick += this.OnPositionChangeTimerTick;
            this.timer.Interval = TimeSpan.FromMilliseconds(GPS_POSITION_CHANGE_TIME_MS);
        }

        public void Move(IGeoCoordinates startPosition, IGeoCoordinates endPosition, int speedKmh)
        {
            // Stops any running trip first, so calling Move again restarts from the new start
            // point.
            this.timer.Stop();
            double distance = GeoHelper.GetDistanceBetween(startPosition, endPosition);
            // Speed is truncated to a whole number before it is used for the step count.
            this.speedMps = (int)(speedKmh / MeasureHelper.UNIT_MPS_TO_KPH);
            this.currentStepIndex = 0;
            // One step per second, so the step count is distance divided by speed, truncated;
            // distance 1005 at speed 10 gives 100 steps of 10.05, which together still cover the
            // whole distance.
            this.totalStepCount = (int)(distance / this.speedMps);
            this.stepDistance = distance / this.totalStepCount;
            this.stepAngle = GeoHelper.GetAngleBetween(startPosition, endPosition);

            this.Running = true;

            ApplicationService.NmaaRuntime.Sensors.PositioningSimulation = true;
            // The caller's start object is modified in place to carry speed and course.
            startPosition.Speed = speedMps;
            startPosition.Course = stepAngle;
            this.currentPosition = startPosition;
            ApplicationService.NmaaRuntime.Sensors.FeedSimulatedPosition(startPosition);
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
            this.Running = false;
            ApplicationService.NmaaRuntime.Sensors.PositioningSimulation = false;
        }

        private void OnPositionChangeTimerTick(object sender, EventArgs e)
        {
            // Stopping during the tick and restarting at the end measures the next interval from
            // after the feed.
            this.timer.Stop();
            IGeoCoordinates nextPosition;
            if (this.currentStepIndex < this.totalStepCount)
            {
                nextPosition = GeoHelper.GetCoordinatesByDistance(this.currentPosition, this.stepAngle, this.stepDistance);
                nextPosition.Speed = this.speedMps;
                this.currentStepIndex++;
            }
            else
            {
                // Past the last step the same point is fed again with speed 0, so positions keep
                // arriving at the end point.
                nextPosition = this.currentPosition;
                this.currentPosition.Speed = 0;
            }
            this.currentPosition = nextPosition;
            ApplicationService.NmaaRuntime.Sensors.FeedSimulatedPosition(nextPosition);
            this.timer.Start();
        }
    }
}
