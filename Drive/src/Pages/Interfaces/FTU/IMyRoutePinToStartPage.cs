/*
 * Pin-to-start page view contract: a write-only title, a readable MenuTile and one pin click
 * event.
 */
using System.Windows;
using Drive.Controls;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces.FTU
{
    public interface IMyRoutePinToStartPage : IPage
    {
        string PageTitle { set; }

        MenuTile FakeMenuTile { get; }

        event RoutedEventHandler PinToStartButtonClick;
    }
}
