namespace Drive.Presenters.Pages.Interfaces
{
    /// <summary>
    /// The presenter of the search page; the page calls nothing on it beyond holding it.
    /// </summary>
    public interface ISearchPagePresenter
    {
    }
}
