using System;
using System.Device.Location;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Car Location Auto Saver Service checks intermittently the Speed and Accuracy
    /// and stores the car location after the car has been stationary for a while.
    /// </summary>
    public interface ICarLocationAutoSaverService
    {
        /// <summary>
        /// Latest saved location of the car automatically.
        /// </summary>
        GeoCoordinate CarLocation { get; }

        /// <summary>
        /// Moment in time when the last Auto save happened.
        /// </summary>
        DateTime? LastSaved { get; }

        /// <summary>
        /// Start a session to check intermittently the Speed and Accuracy
        /// and stores the car location after the car has been stationary for a while.
        /// </summary>
        void StartSession();

        /// <summary>
        /// Stop the current session.
        /// </summary>
        void StopSession();
    }
}
