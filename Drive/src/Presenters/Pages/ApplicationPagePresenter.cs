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

        private static readonly ApplicationContext applicationContext = new ApplicationContext();

        /// <summary>
        /// The application's context; its static members are reached through this name as well.
        /// </summary>
        protected ApplicationContext ApplicationContext
        {
            get { return applicationContext; }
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
