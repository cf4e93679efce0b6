/*
 * Presenter callbacks, one for each of three route optimization choices the user can check.
 */
namespace Drive.Presenters.Pages.Interfaces
{
    public interface IRouteOptimizationPagePresenter
    {
        void OnEconomicCheck();
        void OnFastestCheck();
        void OnShortestCheck();
    }
}
