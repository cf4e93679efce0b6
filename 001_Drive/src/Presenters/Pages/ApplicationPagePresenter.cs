using Drive.FrameworkExtensions;

namespace Drive.Presenters.Pages
{
    public abstract class ApplicationPagePresenter
    {
        public abstract void Setup(IPage page);

        private IPage page = null;

        public IPage Page
        {
            get { return page; }
        }

        /// <summary>
        /// The page must be stored before Setup runs, so that Setup can read Page.
        /// </summary>
        public void SetApplicationPage(IPage page)
        {
            this.page = page;

            this.Setup(page);
        }
    }
}
