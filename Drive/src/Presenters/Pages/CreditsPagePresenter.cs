/*
 * Keeps the credits page's scroll position across navigation: state is loaded from the page state
 * dictionary on every arrival and saved on every departure that is not a Back navigation.
 */
using Drive.Pages.Interfaces;
using Drive.Presenters.Pages.Interfaces;
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages
{
    public class CreditsPagePresenter : ICreditsPagePresenter
    {
        private ICreditsPage creditsPage;

        public CreditsPagePresenter(ICreditsPage page)
        {
            creditsPage = page;
            creditsPage.OrientationChanged += OnPageOrientationChanged;
            creditsPage.NavigatedTo += OnNavigatedTo;
            creditsPage.NavigatedFrom += OnNavigatedFrom;
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            IDictionary<string, object> pageState = creditsPage.PageState;
            creditsPage.PageScrollableContainer.LoadStateFrom(pageState);
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            IDictionary<string, object> pageState = creditsPage.PageState;

            // A Back navigation leaves the page without saving, while any other departure saves
            // the state so the next arrival can load it.
            if (e.NavigationMode != NavigationMode.Back)
            {
                creditsPage.PageScrollableContainer.SaveStateTo(pageState);
            }
        }

        private void OnPageOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            creditsPage.PageScrollableContainer.Orientation = e.Orientation;
        }
    }
}
