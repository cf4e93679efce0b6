namespace Drive.Presenters.Pages.Interfaces
{
    /// <summary>
    /// The presenter of the settings page; the page calls nothing on it beyond holding it.
    /// </summary>
    public interface ISettingsPagePresenter
    {
    }
}
