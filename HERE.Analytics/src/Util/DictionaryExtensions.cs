using System.Collections.Generic;

namespace HERE.Analytics.Util
{
    internal static class DictionaryExtensions
    {
        /// <summary>
        /// Adds every entry of <paramref name="items"/>; a key already present throws, as Add does.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> items)
        {
            foreach (var item in items)
            {
                dictionary.Add(item.Key, item.Value);
            }
        }
    }
}
