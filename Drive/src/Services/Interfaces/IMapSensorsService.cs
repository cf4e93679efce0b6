/*
 * Start and Stop are its only members, and callers bracket sensor use with them.
 */
namespace Drive.Services.Interfaces
{
    public interface IMapSensorsService
    {
        void Start();
        void Stop();
    }
}
