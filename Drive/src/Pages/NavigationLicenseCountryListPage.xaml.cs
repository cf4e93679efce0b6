/*
 * Shows the countries the license service reports as licensed, one plain text row per country
 * name, built once when the page is constructed. The scroll container follows the page
 * orientation.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    public partial class NavigationLicenseCountryList : ApplicationPage
    {
        public NavigationLicenseCountryList()
        {
            InitializeComponent();
            OrientationChanged += OnOrientationChanged;
            PopulateCountries();
        }

        /// <summary>
        /// Maps each licensed country code to a display name through CountryHelper and drops codes
        /// that give a null or empty name. It then sorts the names alphabetically and appends one
        /// TextBlock per name to ItemsPanel. Nothing here clears the panel, so this is run once,
        /// from the constructor.
        /// </summary>
        private void PopulateCountries()
        {
            var list = ApplicationContext.Services.LicenseService;

            var items = LicenseHelper.GetLicensedCountries(list)
                .Select(x => CountryHelper.GetCountryByCountryCode(x, false)).Where(x => !string.IsNullOrEmpty(x)).OrderBy(x => x);

            foreach (var item in items)
            {
                var itemAsTextBlock = new TextBlock
                {
                    Margin = new Thickness(20,5,5,15),
                    FontSize = 32,
                    FontFamily = new FontFamily("Segoe WP SemiLight"),
                    Text = item
                };
                ItemsPanel.Children.Add(itemAsTextBlock);
            }
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            ScrollableContainer.Orientation = e.Orientation;
        }
    }
}
