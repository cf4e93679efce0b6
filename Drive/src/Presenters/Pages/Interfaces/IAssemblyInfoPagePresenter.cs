/*
 * Contract with one call that returns the version as a string.
 */
namespace Drive.Presenters.Pages.Interfaces
{
    public interface IAssemblyInfoPagePresenter
    {
        string GetVersionText();
    }
}
