/*
 * Logging is started against an IMapMatcherObserver and ended by Stop.
 */
using Nokia.CALTATO;

namespace Drive.Services.Interfaces
{
    public interface IPositioningLoggingService
    {
        void Start(IMapMatcherObserver mapMatcher);
        void Stop();
    }
}
