using System;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// This interface defines required methods for service responsible for saving settings.
    /// </summary>
    public interface ISettingsStorageService
    {
        /// <summary>
        /// Raised when settings could not be saved. AddOrUpdateValue also reports this through its
        /// bool result.
        /// </summary>
        event EventHandler SettingsFailedEvent;

        /// <summary>
        /// Updates or adds the specified settings value. 
        /// </summary>
        /// <param name="key">The name of the key.</param>
        /// <param name="value">The value to be set.</param>
        bool AddOrUpdateValue(string key, object value);

        /// <summary>
        /// Gets the current value or the default that you specify.
        /// </summary>
        /// <typeparam name="T">Vaue of key</typeparam>
        /// <param name="key">Key for settings</param>
        /// <param name="defaultValue">default value if key is not set</param>
        /// <returns>Value for key</returns>
        T GetValueOrDefault<T>(string key, T defaultValue);

        /// <summary>
        /// Gets the current value or the default that you specify.
        /// If a null is passed as the default value, without specifying 
        /// the generic type (e.g. An empty string - ""), the method will fail and 
        /// throw an ArgumentException.
        /// </summary>
        /// <typeparam name="T">Vaue of key</typeparam>
        /// <param name="key">Key for settings</param>
        /// <returns>Value for key</returns>
        T GetValueOrDefault<T>(string key);
    }
}
