namespace HERE.Analytics.Model
{
    /// <summary>
    /// List of tracking providers for the event.
    /// </summary>
    internal class Providers : SerializeableDictionary
    {
        /// <summary>
        /// Sets all providers enabled or disabled.
        /// </summary>
        /// <returns>Self refrence.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public Providers SetDefault(bool enabled)
        {
            // "All" is the key for every provider at once. Any individual SetEnabled entries sit
            // alongside it in the same dictionary.
            Add("All", enabled);

            return this;
        }

        /// <summary>
        /// Sets the enabled.
        /// </summary>
        /// <returns>Self refrence.</returns>
        /// <param name="providerName">Provider's name.</param>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public Providers SetEnabled(string providerName, bool enabled)
        {
            // The provider name is stored as the key, with the flag as its value.
            Add(providerName, enabled);

            return this;
        }
    }
}
