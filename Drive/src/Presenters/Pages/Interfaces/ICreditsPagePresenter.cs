namespace Drive.Presenters.Pages.Interfaces
{
    /// <summary>
    /// The credits page's presenter: it keeps the page's scroll position.
    /// </summary>
    public interface ICreditsPagePresenter
    {
    }
}
