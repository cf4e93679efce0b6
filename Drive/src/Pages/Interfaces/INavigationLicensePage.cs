namespace Drive.Pages.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for Navigation License page.
    /// </summary>
    public interface INavigationLicensePage : IPage
    {
        /// <summary>
        /// Occurs when the upgrade button is clicked.
        /// </summary>
        event RoutedEventHandler UpgradeButtonClick;

        /// <summary>
        /// Occurs when navigation licenses hytperlink is clicked.
        /// </summary>
        event EventHandler LinkClick;

        /// <summary>
        /// Sets a value indicating whether the currently available license is a global license.
        /// </summary>
        bool IsGlobalLicense { set; }

        /// <summary>
        /// Sets a value indicating whether upgrade is possible.
        /// </summary>
        bool IsUpgradePossible { set; }

        /// <summary>
        /// Sets the country list.
        /// </summary>
        /// <param name="licensedCountryCodes">The list of country codes.</param>
        void SetCountryList(IEnumerable<string> licensedCountryCodes);
    }
}
