namespace HERE.Analytics.Model
{
    /// <summary>
    /// Traits (custom attributes) of a user.
    /// </summary>
    internal class Traits : SerializeableDictionary
    {
        private const string TraitsKeyAddress = "address";

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "address")]
        public Location Address
        {
            get
            {
                object address;
                // A missing key leaves address null. The cast below also gives null when the
                // stored value is not a Location.
                TryGetValue(TraitsKeyAddress, out address);
                return address as Location;
            }
            set
            {
                // The indexer adds or overwrites the entry. Setting null keeps the key with a null
                // value rather than removing it.
                this[TraitsKeyAddress] = value;
            }
        }
    }
}
