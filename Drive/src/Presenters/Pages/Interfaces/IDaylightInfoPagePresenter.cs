/*
 * Contract exposing latitude and longitude as read-only strings.
 */
namespace Drive.Presenters.Pages.Interfaces
{
    public interface IDaylightInfoPagePresenter
    {
        string Latitude { get; }
        string Longitude { get; }
    }
}
