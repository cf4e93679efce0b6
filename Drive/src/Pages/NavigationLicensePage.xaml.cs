using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Drive.Pages
{
    /// <summary>
    /// Where navigation is licensed: everywhere, or the listed countries. The upgrade button shows only when an
    /// upgrade is possible.
    /// </summary>
    public partial class NavigationLicensePage : ApplicationPage, INavigationLicensePage
    {
        public event RoutedEventHandler UpgradeButtonClick
        {
            add { UpgradeButton.Click += value; }
            remove { UpgradeButton.Click -= value; }
        }

        public event EventHandler LinkClick;

        public bool IsGlobalLicense
        {
            set
            {
                GlobalLicenseText.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                CountryContainer.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool IsUpgradePossible
        {
            set { UpgradeButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public NavigationLicensePage()
        {
            InitializeComponent();
        }

        public void SetCountryList(IEnumerable<string> licensedCountryCodes)
        {
            CountryContainer.Children.Clear();
            foreach (string country in licensedCountryCodes)
            {
                CountryContainer.Children.Add(new TextBlock { Text = country });
            }
        }

        private void OnLinkClick(object sender, RoutedEventArgs e)
        {
            if (LinkClick != null)
                LinkClick(this, EventArgs.Empty);
        }
    }
}
