/*
 * Simulates driving along a route by feeding a position to the NMAA sensors once per second,
 * moving a fixed distance along the route geometry on each tick. Start takes over positioning: it
 * stops any running GPS log playback and the map sensors, switches the sensors into simulation
 * mode and starts the timer. Stop undoes each of these steps and plays the log again only if it
 * had been running. Between the two, OnTimerTicked walks the route vertex by vertex, keeping its
 * place in currentPosition and currentIndex.
 */
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Drive.Services
{
    public class RoutePositionSimulator : IRoutePositioningSimulator
    {
        /// <summary>
        /// Also the distance moved per tick, since each tick lasts POSITIONING_INTERVAL_S of one
        /// second: 13 m per tick.
        /// </summary>
        private const double DEFAULT_SPEED = 13;   //45km/h -> m/s
        private const double POSITIONING_INTERVAL_S = 1;
        
        private readonly DispatcherTimer timer;
        private readonly IGpsSimulationService gpsSimulationService;
        private readonly ISensorsAccess sensors;
        private readonly IMapSensorsService mapSensors;
        private IList<IGeoCoordinates> routeGeometry;
        private double stepDistance;
        /// <summary>
        /// Index of the route vertex currently being approached; a null currentPosition means the
        /// next tick starts at the route's first point.
        /// </summary>
        private int currentIndex;
        private IGeoCoordinates currentPosition;
        private bool gpsLogSimulationWasRunning = false;

        /// <summary>
        /// Indicates whether the positioning is being simulated.
        /// </summary>
        public bool IsRunning { get; private set; }
        private double Speed { get; set; }

        public RoutePositionSimulator()
        {
            Speed = DEFAULT_SPEED;

            gpsSimulationService = ApplicationContext.Services.GpsSimulation;

            sensors = ApplicationService.NmaaRuntime.Sensors;
            mapSensors = ApplicationContext.Services.MapSensors;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(POSITIONING_INTERVAL_S);
            timer.Tick += OnTimerTicked;
        }

        public void Start(IRoute route)
        {
            // Speed and Course set at the first and last vertex on later ticks are written onto
            // the route's own point objects in this list.
            routeGeometry = route.Geometry;
            //We have to shift back China coordinates to get the positions along the route in the move direction.
            foreach (var point in routeGeometry)
            {
                GeoHelper.ChinaShiftBack(sensors, point);
            }
            stepDistance = Speed;
            IsRunning = true;

            // Remembered so that Stop resumes GPS log playback only when it was playing before.
            gpsLogSimulationWasRunning = gpsSimulationService.Running;
            gpsSimulationService.Stop();

            mapSensors.Stop();

            // Simulation is switched off and then on again, so it ends up on even if it was
            // already enabled.
            sensors.PositioningSimulation = false;
            sensors.PositioningSimulation = true;

            timer.Start();
        }

        public void Stop()
        {
            // Clearing the position and index means a later Start begins at the first point of its
            // new route.
            routeGeometry = null;
            currentPosition = null;
            currentIndex = 0;
            IsRunning = false;
            timer.Stop();
            
            sensors.PositioningSimulation = false;
            if (gpsLogSimulationWasRunning)
                gpsSimulationService.Play();

            mapSensors.Start();
        }
        
        /// <summary>
        /// Feeds a position to nmaa.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimerTicked(object sender, EventArgs e)
        {
            // The timer is paused during the tick and restarted at the end, so the one-second
            // interval counts from the end of each tick's work.
            timer.Stop();
            if (currentPosition == null)
            {
                //RoutePositionSimulator was just started:We are at the route beginning
                currentPosition = routeGeometry[0];
                currentPosition.Speed = double.NaN;
                // The first tick needs at least two route points; it only sets the start point's
                // course toward the second point and feeds nothing, and the next tick moves on
                // from there.
                currentPosition.Course = GeoHelper.GetAngleBetween(routeGeometry[0], routeGeometry[1]);
                currentIndex = 1;
            }
            else
            {
                var point2 = routeGeometry[currentIndex];
                var dist_cp2 = GeoHelper.GetDistanceBetween(currentPosition, point2);

                var hasNextPoint = dist_cp2 >= stepDistance;
                // There is enough room on the current segment, so the simulator moves straight
                // stepDistance metres toward the vertex being approached.
                if (hasNextPoint)
                {
                    //Next position: in line with the current position towards the next point
                    currentPosition = GetInBetweenPoint(currentPosition, point2, stepDistance);
                    currentPosition.Speed = double.NaN;
                    FeedFakePosition(currentPosition);
                }
                else
                {
                    //Next position: between the end point of the next segment towards the one after this one
                    double covered = dist_cp2;
                    // Otherwise the remaining dist_cp2 metres to that vertex count as covered, and
                    // the rest of the step continues on the following segments.
                    var isLast = currentIndex == routeGeometry.Count - 1;
                    if (isLast)
                    {
                        // At the final vertex, the end point is fed with the last course so the
                        // heading does not jump, then the state resets so the next tick starts
                        // over at the route's beginning.
                        double course = currentPosition.Course;
                        //We are at the last point of the route
                        currentPosition = routeGeometry[routeGeometry.Count - 1];
                        currentPosition.Course = course;
                        FeedFakePosition(currentPosition);
                        currentPosition = null;
                        currentIndex = 0;
                    }
                    else
                    {
                        //Find out the next route segment
                        double dist_p1p2;
                        IGeoCoordinates point1 = null;
                        // Walks forward one segment at a time, adding each whole segment to
                        // covered, until one is long enough to hold the rest of the step or the
                        // route runs out. For example, with a 13 m step, 5 m left to vertex B, BC
                        // 4 m and CD 20 m: covered grows to 9, then 9 + 20 > 13 puts the next
                        // position 4 m from C toward D.
                        do
                        {
                            currentIndex++;
                            point1 = routeGeometry[currentIndex - 1];
                            point2 = routeGeometry[currentIndex];
                            dist_p1p2 = GeoHelper.GetDistanceBetween(point1, point2);
                            hasNextPoint = covered + dist_p1p2 > stepDistance;
                            isLast = currentIndex == routeGeometry.Count - 1;
                            if (!hasNextPoint)
                                covered += dist_p1p2;
                        }
                        while (!hasNextPoint && !isLast);

                        // The remaining segments were too short for a full step, so the run ends
                        // at the last point, as in the branch above.
                        if (isLast && !hasNextPoint)
                        {
                            var course = currentPosition.Course;
                            //We are at the last point of the route
                            currentPosition = routeGeometry[routeGeometry.Count - 1];
                            currentPosition.Course = course;
                            currentPosition.Speed = double.NaN;
                            FeedFakePosition(currentPosition);
                            currentPosition = null;
                            currentIndex = 0;
                        }
                        else
                        {
                            currentPosition = GetInBetweenPoint(point1, point2, stepDistance - covered);
                            currentPosition.Speed = double.NaN;
                            FeedFakePosition(currentPosition);
                        }
                    }
                }
            }
            
            timer.Start();
        }

        private void FeedFakePosition(IGeoCoordinates position)
        {
            // The sensors receive the result of GeoHelper.CloneGeoCoordinates rather than the
            // route's point object.
            var clone = GeoHelper.CloneGeoCoordinates(position);
            sensors.FeedSimulatedPosition(clone);
        }

        private IGeoCoordinates GetInBetweenPoint(IGeoCoordinates point1, IGeoCoordinates point2, double distance)
        {
            // The distance is not limited to the segment length; both callers pass at most the
            // distance from point1 to point2.
            var course = GeoHelper.GetAngleBetween(point1, point2);

            return GeoHelper.GetCoordinatesByDistance(point1, course, distance);
        }
    }
}
