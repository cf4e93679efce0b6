/*
 * Contract with a single member, a Terminate that takes a forcedOnline flag.
 */
namespace Drive.Presenters.Controls.Interfaces
{
    public interface IHelicopterViewPresenter
    {
        void Terminate(bool forcedOnline);
    }
}
