/*
 * Drives navigation along an IRoute: a route is either calculated and started in one call, or an
 * existing route is guided or simulated. Events announce start, failure, stop, rerouting,
 * speeding, arrival, new maneuvers and recovery route swaps. Properties expose progress, such as
 * elapsed distance and time, time to arrival, delay, the next two maneuvers and intersection
 * points. Suspend and Resume take an app state dictionary.
 */
using Drive.FrameworkExtensions;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public interface IGuidanceService
    {
        event EventHandler<EventArgs> FollowRoadChanged;

        /// <summary>
        /// Carries the route being navigated inside EventArgs&lt;IRoute&gt;.
        /// </summary>
        event EventHandler<EventArgs<IRoute>> NavigationStarted;

        event EventHandler<EventArgs> NavigationFailed;

        event EventHandler<EventArgs> NavigationStopped;

        /// <summary>
        /// RerouteBegin and RerouteEnd use the parameterless EmptyEventHandler, unlike most events
        /// here.
        /// </summary>
        event EmptyEventHandler RerouteBegin;

        event EmptyEventHandler RerouteEnd;

        event EventHandler<EventArgs> SpeedExceededBegin;

        event EventHandler<EventArgs> SpeedExceededEnd;

        event EventHandler<EventArgs> SpeedExceededAudioAlert;

        event EventHandler<EventArgs> DestinationReached;

        event EventHandler<EventArgs> ManeuverAvailable;

        event EmptyEventHandler RecoveryRouteSwapBegin;

        event EmptyEventHandler RecoveryRouteSwapEnd;

        bool FollowRoad { get; }

        bool Rerouting { get; }

        bool IsOverspeeding { get; }

        int ElapsedDistance { get; }

        int ElapsedTime { get; }

        int TimeToArrival { get; }

        double Delay { get; }

        TrafficRequestState TrafficState { get; }

        GuidanceMode Mode { get; }

        // navigation' status which indicates if the vehicle is traveling along the calculated route.
        bool IsNavigating { get; }

        IRoute CurrentRoute { get; }

        IRoute RouteToFinalDestination { get; }

        IManeuver NextManeuver { get; }

        IManeuver AfterNextManeuver { get; }

        int NextManeuverDistance { get; }

        int DestinationDistance { get; }

        IGeoCoordinates FirstIntersectionPoint { get; }

        IGeoCoordinates SecondIntersectionPoint { get; }

        IGeoCoordinates JoiningManeuverPoint1 { get; }

        IGeoCoordinates JoiningManeuverPoint2 { get; }

        IRoute RecoveryRoute { get; }

        string LastReroutingType { get; }

        bool OneWayStreet { get; }

        /// <summary>
        /// Calculates a route between the two coordinates asynchronously and returns the outcome as
        /// RoutingArgs.
        /// </summary>
        Task<RoutingArgs> CalculateRouteAndStartNavigation(GeoCoordinate defaultStartPosition, GeoCoordinate endPosition);

        void StartGuidance(IRoute route);

        /// <summary>
        /// Takes the same IRoute argument as StartGuidance.
        /// </summary>
        void StartGuidanceSimulation(IRoute route);

        void StartAssistance();

        void ResetTrackingValues();

        void Stop();

        void RepeatVoiceCommand();

        void Suspend(IDictionary<string, object> appState);

        void Resume(IDictionary<string, object> appState);
    }
}
