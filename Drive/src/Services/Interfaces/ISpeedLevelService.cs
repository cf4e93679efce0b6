/*
 * Publishes an integer speed level with a change event, active between Start and Stop.
 */
using System;

namespace Drive.Services.Interfaces
{
    public interface ISpeedLevelService
    {
        event EventHandler<EventArgs> SpeedLevelChanged;

        int CurrentLevel { get; }

        void Start();

        void Stop();
    }
}
