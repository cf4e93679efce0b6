namespace Drive.Presenters.Pages.Interfaces
{
    /// <summary>
    /// The presenter of the units settings page; the page calls nothing on it beyond holding it.
    /// </summary>
    public interface IUnitsSettingsPagePresenter
    {
    }
}
