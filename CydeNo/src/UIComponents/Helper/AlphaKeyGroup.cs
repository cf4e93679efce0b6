using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CydeNo.UIComponents.Helper
{
    /// <summary>
    /// One group of a jump list: the items whose key starts with the group's letter ("#" for
    /// keys that do not start with a letter).
    /// </summary>
    public class AlphaKeyGroup<T> : List<T>
    {
        private const string OtherKey = "#";

        public AlphaKeyGroup(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        /// <summary>
        /// Groups the items by the first letter of their key, "#" first and the letters in the
        /// culture's order; sort also orders the items of each group by key.
        /// </summary>
        public static List<AlphaKeyGroup<T>> CreateGroups(IEnumerable<T> items, CultureInfo culture, Func<T, string> getKey, bool sort)
        {
            var comparer = StringComparer.Create(culture, true);
            var groups = new Dictionary<string, AlphaKeyGroup<T>>();
            foreach (var item in items ?? Enumerable.Empty<T>())
            {
                string key = getKey(item) ?? string.Empty;
                string groupKey = key.Length > 0 && char.IsLetter(key[0]) ? key.Substring(0, 1).ToUpper(culture) : OtherKey;
                AlphaKeyGroup<T> group;
                if (!groups.TryGetValue(groupKey, out group))
                {
                    groups[groupKey] = group = new AlphaKeyGroup<T>(groupKey);
                }

                group.Add(item);
            }

            if (sort)
            {
                foreach (var group in groups.Values)
                {
                    group.Sort((a, b) => comparer.Compare(getKey(a) ?? string.Empty, getKey(b) ?? string.Empty));
                }
            }

            return groups.Values.OrderBy(g => g.Key == OtherKey ? 0 : 1).ThenBy(g => g.Key, comparer).ToList();
        }
    }
}
