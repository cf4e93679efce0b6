/*
 * Exposes the page's map control through the locator page interface, so code that holds only the
 * interface can still reach the map.
 */
#region

using Drive.Pages.Interfaces;

#endregion

namespace Drive.Pages
{
    public partial class MyCarLocationLocatorPage : IMyCarLocationLocatorPage
    {
        public MyCarLocationLocatorPage()
        {
            this.InitializeComponent();
        }

        #region IMyCarLocationLocatorPage Members

        public Controls.Interfaces.IRichMap Map
        {
            get { return this.MapControl; }
        }
        #endregion
    }
}
