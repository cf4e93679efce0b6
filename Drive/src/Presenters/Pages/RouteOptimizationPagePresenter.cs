/*
 * Shows three route types as check items and checks the one currently stored in route settings.
 * Choosing a type writes it to the settings and reads it back. If it was stored, the page pops
 * back; otherwise the page re-checks whatever value the settings hold. Orientation changes are
 * forwarded to the page's scroll container.
 */
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Pages.Settings;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Pages
{
    using Microsoft.Phone.Controls;
    using Pages.Interfaces;
    using Services;
    using Nokia.CALTATO;

    public class RouteOptimizationPagePresenter : IRouteOptimizationPagePresenter
    {
        private IRouteOptimizationPage routeOptimizationPage;
        private IRouteSettingsService routeSettings;

        public RouteOptimizationPagePresenter(IRouteOptimizationPage page)
        {
            this.routeOptimizationPage = page;
            this.routeOptimizationPage.OrientationChanged += OnOrientationChanged;

            this.routeSettings = ApplicationContext.Services.RouteSettings;

            LoadSettings();
        }

        #region Public methods

        public void OnFastestCheck()
        {
            SaveValue(TRouteType.TrFastest);
        }

        public void OnShortestCheck()
        {
            SaveValue(TRouteType.TrShortest);
        }

        public void OnEconomicCheck()
        {
            SaveValue(TRouteType.TrEconomic);
        }

        #endregion

        #region Events

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Keeps the scroll container's layout in step with the page orientation.
            routeOptimizationPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        #endregion

        #region Implementation
        
        private void SaveValue(TRouteType newValue)
        {
            routeSettings.RouteType = newValue;
            // The read-back decides the outcome. A value that was not kept redraws the checks
            // instead of leaving the page.
            if (routeSettings.RouteType == newValue)
            {
                NavigationHelper.PopBack();
            }
            else
            {
                LoadSettings();
            }
        }

        private void LoadSettings()
        {
            // Any other route type leaves all three items unchecked.
            switch (routeSettings.RouteType)
            {
                case TRouteType.TrFastest:
                    routeOptimizationPage.CheckFastestItem();
                    break;

                case TRouteType.TrShortest:
                    routeOptimizationPage.CheckShortestItem();
                    break;

                case TRouteType.TrEconomic:
                    routeOptimizationPage.CheckEconomicItem();
                    break;
            }
        }

        #endregion
    }
}
