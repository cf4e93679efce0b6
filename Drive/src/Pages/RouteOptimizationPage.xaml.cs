/*
 * A view for picking one of three route optimizations. The constructor builds a presenter around
 * this page, and each item click is passed to the presenter. The presenter then sets the checked
 * item back through the Check methods, so the page holds no selection logic of its own.
 */
using System.Windows;
using Drive.Presenters.Pages;
using Drive.Presenters.Pages.Interfaces;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    public partial class RouteOptimizationPage : ApplicationPage, IRouteOptimizationPage
    {
        private IRouteOptimizationPagePresenter presenter;

        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }

        public RouteOptimizationPage()
        {
            InitializeComponent();
            // The presenter is created after InitializeComponent, so the named items already exist
            // when it receives the page.
            presenter = new RouteOptimizationPagePresenter(this);
        }

        public void CheckFastestItem()
        {
            FastestItem.IsChecked = true;
        }

        public void CheckShortestItem()
        {
            ShortestItem.IsChecked = true;
        }

        public void CheckEconomicItem()
        {
            EconomicItem.IsChecked = true;
        }

        private void OnFastestClick(object sender, RoutedEventArgs e)
        {
            presenter.OnFastestCheck();
        }

        private void OnShortestClick(object sender, RoutedEventArgs e)
        {
            presenter.OnShortestCheck();
        }

        private void OnEconomicClick(object sender, RoutedEventArgs e)
        {
            presenter.OnEconomicCheck();
        }
    }
}
