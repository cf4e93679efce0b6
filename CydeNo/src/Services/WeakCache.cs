using System.Runtime.CompilerServices;

namespace CydeNo.Services
{
    /// <summary>
    /// Cache keyed by object identity that holds its keys weakly: an entry goes once its key is collected.
    /// </summary>
    internal class WeakCache<TKey, TValue>
        where TKey : class
        where TValue : class
    {
        private readonly ConditionalWeakTable<TKey, TValue> table = new ConditionalWeakTable<TKey, TValue>();

        /// <summary>
        /// Stores the value for the key, replacing any earlier one.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            table.AddOrUpdate(key, value);
        }

        /// <summary>
        /// The value stored for the key, or null.
        /// </summary>
        public TValue GetValue(TKey key)
        {
            TValue value;
            return table.TryGetValue(key, out value) ? value : null;
        }
    }
}
