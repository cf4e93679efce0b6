/*
 * Manage-maps view contract with a write-only title and download and update click events; it does
 * not extend IPage.
 */
using System.Windows;

namespace Drive.Pages.MapOptions.Interfaces
{
    public interface IManageMapsPage
    {
        string PageTitle { set; }
        event RoutedEventHandler DownloadMapsButtonClick;
        event RoutedEventHandler UpdateMapsButtonClick;
    }
}
