using System;
using System.Collections.Generic;
using System.Linq;

namespace Drive.Utils
{
    /// <summary>
    /// Sequence helpers where "no value" is null.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The first match, or null.
        /// </summary>
        public static T TryFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate) where T : class
        {
            return source.FirstOrDefault(predicate);
        }

        /// <summary>
        /// The selector's results that are not null.
        /// </summary>
        public static IEnumerable<TResult> Choose<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) where TResult : class
        {
            return source.Select(selector).Where(x => x != null);
        }
    }
}
