using Drive.Controls;
using Drive.Pages.Interfaces.FTU;
using System.Windows;

namespace Drive.Pages.FTU
{
    /// <summary>
    /// First use of the commute: shows how the commute tile looks and offers to pin it to start.
    /// </summary>
    public partial class MyRoutePinToStartPage : FrameworkExtensions.ApplicationPage, IMyRoutePinToStartPage
    {
        public string PageTitle
        {
            set { pageTitle.Text = value; }
        }

        public MenuTile FakeMenuTile
        {
            get { return FakeTile; }
        }

        public event RoutedEventHandler PinToStartButtonClick
        {
            add { PinToStartButton.Click += value; }
            remove { PinToStartButton.Click -= value; }
        }

        public MyRoutePinToStartPage()
        {
            InitializeComponent();
        }
    }
}
