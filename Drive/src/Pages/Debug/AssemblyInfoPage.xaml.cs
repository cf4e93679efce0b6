/*
 * Displays a version string on a debug page. The page builds its presenter and passes itself as
 * the view. Each navigation to the page copies the presenter's version text into the text block.
 */
namespace Drive.Pages.Debug
{
    using System.Windows.Navigation;
    using Drive.FrameworkExtensions;
    using Drive.Pages.Debug.Interfaces;
    using Drive.Presenters.Pages;
    using Drive.Presenters.Pages.Interfaces;

    public partial class AssemblyInfoPage : ApplicationPage, IAssemblyInfoPage
    {
        private IAssemblyInfoPagePresenter presenter;

        public AssemblyInfoPage()
        {
            this.InitializeComponent();

            this.presenter = new AssemblyInfoPagePresenter(this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // This runs on every arrival, so the text is fetched again after coming back from
            // another page.
            this.VersionTextBlock.Text = this.presenter.GetVersionText();
        }
    }
}
