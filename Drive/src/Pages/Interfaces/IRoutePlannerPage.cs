/*
 * Route planner view contract that joins the map, page and dialog contracts and adds layout
 * refresh and Visibility.
 */
using System.Windows;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface IRoutePlannerPage : IMapPage, IPage, IDialogPage
    {
        void UpdateLayout();
        Visibility Visibility { get; set; }
    }
}
