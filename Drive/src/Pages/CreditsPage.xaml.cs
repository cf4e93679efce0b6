/*
 * Code-behind for the credits page that holds nothing but its presenter. The presenter is created
 * after the XAML is built and gets this page as its view.
 */
using System.Windows;
using System.Windows.Controls;
using Drive.Controls;
using Drive.Presenters.Pages;
using Drive.Presenters.Pages.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Utils;
using Drive.FrameworkExtensions;
using Drive.Common.Assets.i18n;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    public partial class CreditsPage : ApplicationPage, ICreditsPage
    {
        private ICreditsPagePresenter presenter;

        public CreditsPage()
        {
            InitializeComponent();
            presenter = new CreditsPagePresenter(this);
        }

        /// <summary>
        /// Gives the presenter the page's scroll container through the page interface.
        /// </summary>
        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }
    }
}
