namespace Drive.Presenters.Pages.Interfaces
{
    public interface ICopyrightsPagePresenter
    {
        void NavigateToSRTMSite();
        void NavigateToOpenSourcePage();
        void NavigateToOnPlanetarySite();
        void NavigateToNavInfoSite();
        void NavigateToNavTeqSite();
    }
}
