/*
 * A context dictionary that starts with an empty Traits entry under "traits", which is exposed
 * through a typed property.
 */
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
	//A dictionary of extra context to attach to the call
    internal class EventContext : SerializeableDictionary
    {
        private const string ContextKeyTraits = "traits";

        public EventContext()
        {
            var traits = new Traits();
            Add(ContextKeyTraits, traits);
        }

        //Information about the user
        [JsonProperty(PropertyName = "traits")]
        public Traits Traits
        {
            get
            {
                object o;
                TryGetValue(ContextKeyTraits, out o);
                // Yields null if the entry was removed or holds a value that is not a Traits.
                return o as Traits;
            }
            set
            {
                this[ContextKeyTraits] = value;
            }
        }

        /// <summary>
        /// Returns the same instance so that calls can be chained.
        /// </summary>
        public EventContext Add(string key, object val)
        {
            base.Add(key, val);
            return this;
        }
    }
}
