namespace Drive.Presenters.Pages.Interfaces
{
    /// <summary>
    /// The presenter of the credits page; the page calls nothing on it beyond holding it.
    /// </summary>
    public interface ICreditsPagePresenter
    {
    }
}
