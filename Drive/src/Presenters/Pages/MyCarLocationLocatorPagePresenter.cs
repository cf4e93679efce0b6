/*
 * Sets up the car-locator page: Setup keeps the page, wraps the page's map in a RichMapPresenter
 * and hides that map's controls. This class has no handlers, so everything happens once, in Setup.
 */
using Drive.FrameworkExtensions;

using Drive.Common;
using Drive.Presenters.Controls;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services;
using Drive.Pages.Interfaces;

namespace Drive.Presenters.Pages
{
    /// <summary>
    /// Presents locator page functionality for user/application
    /// </summary>
    public class MyCarLocationLocatorPagePresenter : ApplicationPagePresenter
    {
        //////////////////////////////////////////////////////////////////////
        #region Fields

        private IMyCarLocationLocatorPage locatorPage;
        private IRichMapPresenter mapPresenter;
        
        #endregion // Fields
        //////////////////////////////////////////////////////////////////////
        #region Public methods

        /// <summary>
        /// Initial initialization
        /// </summary>
        /// <param name="page">Page object</param>
        public override void Setup(IPage page)
        {
            // The cast throws if the page does not implement IMyCarLocationLocatorPage.
            locatorPage = (IMyCarLocationLocatorPage)page;
            
            mapPresenter = new RichMapPresenter(locatorPage.Map); //init rich map control

            // Passing false hides the map's controls as soon as the map presenter is created.
            mapPresenter.SetMapControlsVisibility(false);
        }

        #endregion // Public methods
    }
}
