using Drive.Pages.Interfaces.FTU;
using System.Windows;

namespace Drive.Pages.FTU
{
    /// <summary>
    /// First use of the commute: set up a first commute now, or finish.
    /// </summary>
    public partial class MyRouteSetupPage : FrameworkExtensions.ApplicationPage, IMyRouteSetupPage
    {
        public string PageTitle
        {
            set { pageTitle.Text = value; }
        }

        public string CloudInfoText
        {
            set { CloudInfo.Text = value; }
        }

        public event RoutedEventHandler SetupFirstCommuteButtonClick
        {
            add { SetupFirstCommuteButton.Click += value; }
            remove { SetupFirstCommuteButton.Click -= value; }
        }

        public event RoutedEventHandler FinishButtonClick
        {
            add { FinishButton.Click += value; }
            remove { FinishButton.Click -= value; }
        }

        public MyRouteSetupPage()
        {
            InitializeComponent();
        }
    }
}
