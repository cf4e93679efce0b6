/*
 * Plays GPS logs: File picks one of AvailableLogs, and the loop, iteration count, speed-up and
 * play-all settings shape playback between Play and Stop.
 */
namespace Drive.Services.Interfaces
{
    public interface IGpsSimulationService
    {
        string[] AvailableLogs { get; }

        string File { get; set; }

        void Initialize();

        int IterationCount { get; set; }
        bool Loop  { get; set; }

        void Play();

        bool PlayAll { get; set; }
        bool Running { get; }
        int SpeedUp  { get; set; }
        void Stop();
    }
}
