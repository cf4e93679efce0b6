/*
 * Intro page view contract with two states: callers set the title, react to the next click and
 * switch between First and Last.
 */
using System.Windows;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces.FTU
{
    public enum MyRouteIntroState { First, Last }

    public interface IMyRouteIntroPage : IPage
    {
        string PageTitle { set; }

        event RoutedEventHandler NextButtonClick;

        /// <summary>
        /// wihtoutAnimation defaults to false when the caller omits it.
        /// </summary>
        void GoToState(MyRouteIntroState introState, bool wihtoutAnimation = false);
    }
}
