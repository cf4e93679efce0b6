/*
 * Simulates positions along a given route between Start and Stop, and IsRunning reports the state.
 */
using Nokia.CALTATO;

namespace Drive.Services.Interfaces
{
    public interface IRoutePositioningSimulator
    {
        bool IsRunning { get; }
        void Start(IRoute route);
        void Stop();
    }
}
