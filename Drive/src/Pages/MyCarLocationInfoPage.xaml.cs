using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using System.Windows;

namespace Drive.Pages
{
    /// <summary>
    /// First visit to the car location: what it does, and whether to show this again.
    /// </summary>
    public partial class MyCarLocationInfoPage : ApplicationPage, IMyCarLocationInfoPage
    {
        public event RoutedEventHandler OkButtonClick
        {
            add { OkButton.Click += value; }
            remove { OkButton.Click -= value; }
        }

        public bool IsDontShowAgainChecked
        {
            get { return DontShowAgainCheckBox.IsChecked == true; }
            set { DontShowAgainCheckBox.IsChecked = value; }
        }

        public MyCarLocationInfoPage()
        {
            InitializeComponent();
        }
    }
}
