/*
 * Clears the back stack on setup, so no earlier page stays reachable through back.
 */
using Drive.FrameworkExtensions;
using Drive.Pages;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Pages
{
    class DiskFullErrorPagePresenter : ApplicationPagePresenter
    {
        public override void Setup(IPage page)
        {
            NavigationHelper.RemoveAllBackEntries();
        }
    }
}
