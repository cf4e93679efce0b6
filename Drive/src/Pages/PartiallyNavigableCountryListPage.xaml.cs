using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;

namespace Drive.Pages
{
    /// <summary>
    /// A page that lists all the countries with at least partially navigable roads.
    /// </summary>
    public partial class PartiallyNavigableCountryListPage : ApplicationPage, IPartiallyNavigableCountryListPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PartiallyNavigableCountryListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add all the countries to a list.
        /// </summary>
        /// <param name="countryList"></param>
        public void SetCountryList(IEnumerable<string> countryList)
        {
            // Looked up once and shared by every entry.
            FontFamily fontFamily = AppResources.Get<FontFamily>("UI_Application_FontFamily");

            // Entries are appended in enumeration order without clearing, so a second call adds
            // the list again. An empty list adds nothing and a null list throws.
            foreach (string country in countryList)
            {
                // The 12-unit bottom margin spaces consecutive entries.
                var textBlock = new TextBlock
                                    {
                                        Text = country,
                                        Margin = new Thickness(0.0, 0.0, 0.0, 12.0),
                                        FontSize = 37.0,
                                        FontFamily = fontFamily
                                    };

                CountryContainer.Children.Add(textBlock);
            }
        }
    }
}
