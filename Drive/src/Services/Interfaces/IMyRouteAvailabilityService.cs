using Drive.FrameworkExtensions;
using System;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Unavailable is 0, so it is the default state before any check runs.
    /// </summary>
    public enum MyRouteAvailabilityState
    {
        /// <summary>
        /// when My Route can't be used at all.
        /// </summary>
        Unavailable = 0,

        /// <summary>
        /// Initializing My Route and waiting availability check.
        /// </summary>
        StateCheckPending,

        /// <summary>
        /// All My Route features are ready to use.
        /// License is present, Maps API is online, User allowed Cloud features.
        /// </summary>
        FullyAvailable,

        /// <summary>
        /// The two Available_ states are partial modes, offline or without GPS, distinct from
        /// FullyAvailable.
        /// </summary>
        Available_Offline,

        Available_GPSDisabled
    }

    public interface IMyRouteAvailabilityService
    {
        event EventHandler<EventArgs<MyRouteAvailabilityState>> AvailabilityStateChanged;
        
        /// <summary>
        /// Accessor to the readiness of the service is ready to use
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Accesses to the current state of the service.
        /// </summary>
        MyRouteAvailabilityState State { get; }

        /// <summary>
        /// Accesses if user has enabled MyRoute by default.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Accesses wether License is restricting to use MyRoute without network connection.
        /// </summary>
        bool IsSupported { get; }

        /// <summary>
        /// Accesses wether License accept usage of Traffic Info.
        /// </summary>
        bool CanStartCommuting { get; }

        /// <summary>
        /// Runs the check and reports the result through AvailabilityStateChanged. Read State after
        /// the event, not right after the call.
        /// </summary>
        void ExecuteAvailabilityCheck();
    }
}
