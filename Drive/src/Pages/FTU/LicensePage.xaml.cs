using Drive.Pages.Interfaces.FTU;
using System.Windows;

namespace Drive.Pages.FTU
{
    /// <summary>
    /// First use: what the navigation licence covers; Continue goes on to the next first-use step.
    /// </summary>
    public partial class LicensePage : FrameworkExtensions.ApplicationPage, ILicensePage
    {
        public string PageTitleText
        {
            set { pageTitle.Text = value; }
        }

        public string LicenseDescriptionText
        {
            set { LicenseDescription.Text = value; }
        }

        public string FeatureListText
        {
            set { FeatureList.Text = value; }
        }

        public string GlobalNavigationInfoText
        {
            set { GlobalNavigationInfo.Text = value; }
        }

        public event RoutedEventHandler ContinueButtonClick
        {
            add { ContinueButton.Click += value; }
            remove { ContinueButton.Click -= value; }
        }

        public LicensePage()
        {
            InitializeComponent();
        }
    }
}
