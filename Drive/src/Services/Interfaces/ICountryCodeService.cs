using System;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Resolves the active country code asynchronously. Subscribe to CountryCodeRecieved before
    /// calling DetermineCountryCode, because the code may be unset until that event fires.
    /// </summary>
    public interface ICountryCodeService
    {
        event EventHandler CountryCodeRecieved;

        /// <summary>
        /// Country code of the current active app.
        /// </summary>
        string CurrentCountryCode { get; }

        /// <summary>
        /// DetermineCountryCode(), can be used for initial check Active app country code available or not.
        /// </summary>
        void DetermineCountryCode();
    }
}
