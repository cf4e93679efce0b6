/*
 * Reads a page-state value by key and casts it to T, falling back to defaultValue when the key is
 * absent.
 */
using System.Collections.Generic;

namespace Drive.Utils
{
    public static class PageStateHelper
    {
        public static T GetValueOrDefault<T>(this IDictionary<string, object> state, string key, T defaultValue)
        {
            return state.ContainsKey(key) ? (T)state[key] : defaultValue;
        }
    }
}
