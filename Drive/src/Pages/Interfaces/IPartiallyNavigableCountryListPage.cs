namespace Drive.Pages.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for Partially Navigable Country List page.
    /// </summary>
    public interface IPartiallyNavigableCountryListPage
    {
        /// <summary>
        /// Sets the country list.
        /// </summary>
        /// <param name="countryList">The list of countries.</param>
        void SetCountryList(IEnumerable<string> countryList);
    }
}
