/*
 * Location bar contract: start, stop, terminate and a visibility switch.
 */
namespace Drive.Presenters.Controls.Interfaces
{
    public interface ILocationBarPresenter
    {
        void Start();
        void Stop();
        void Terminate();
        void SetVisibility(bool visible);
    }
}
