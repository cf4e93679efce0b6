using System.Collections.Generic;
using System.Windows;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Provides some extensions methods for the reading of common types from a <see cref="ResourceDictionary"/> instance.
    /// </summary>
    internal static class ResourceReaderExtensions
    {
        /// <summary>
        /// Tries to the get the associated value from the provided resource dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the value is found, otherwise false.</returns>
        public static bool TryGetValue(this ResourceDictionary dictionary, string key, ref bool value)
        {
            // The stored object is cast to the requested type, so a value of another type throws
            // InvalidCastException instead of returning false.
            return dictionary.GetValueInternal(key, ref value);
        }

        /// <summary>
        /// Tries to the get the associated value from the provided resource dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the value is found, otherwise false.</returns>
        public static bool TryGetValue(this ResourceDictionary dictionary, string key, ref int value)
        {
            return dictionary.GetValueInternal(key, ref value);
        }

        /// <summary>
        /// Tries to the get the associated value from the provided resource dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the value is found, otherwise false.</returns>
        public static bool TryGetValue(this ResourceDictionary dictionary, string key, ref string value)
        {
            return dictionary.GetValueInternal(key, ref value);
        }

        /// <summary>
        /// Tries to the get the associated value from the provided resource dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the value is found, otherwise false.</returns>
        public static bool TryGetValue(this ResourceDictionary dictionary, string key, ref double value)
        {
            return dictionary.GetValueInternal(key, ref value);
        }

        /// <summary>
        /// Tries to the get the associated value from the provided resource dictionary.
        /// </summary>
        /// <typeparam name="T">The type of the values in the array</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="results">The values.</param>
        /// <returns>True if the value is found, otherwise false.</returns>
        public static bool TryGetValue<T>(this ResourceDictionary dictionary, string key, ref T[] results)
        {
            List<T> list;
            // The dictionary itself is the lock, so only code that locks the same instance is kept
            // out during the read.
            lock (dictionary)
            {
                if (dictionary.Contains(key))
                {
                    // The value must be stored as List<T>; arrays or other collections fail the
                    // cast.
                    list = (List<T>)dictionary[key];
                    // The array is a copy, so changing it does not change the stored list.
                    results = list.ToArray();
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Tries to the get the associated value from the provided resource dictionary.
        /// </summary>
        /// <typeparam name="T">The type of values in the list.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="results">The results.</param>
        /// <returns>True if the value is found, otherwise false.</returns>
        public static bool TryGetValue<T>(this ResourceDictionary dictionary, string key, ref List<T> results)
        {
            List<T> list;
            lock (dictionary)
            {
                if (dictionary.Contains(key))
                {
                    list = (List<T>)dictionary[key];
                    // The stored list itself is returned, so changes by the caller show up in the
                    // dictionary.
                    results = list;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the value internal.
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the value is found otherwise false.</returns>
        private static bool GetValueInternal<TObject>(this ResourceDictionary dictionary, string key, ref TObject value)
        {
            lock (dictionary)
            {
                if (dictionary.Contains(key))
                {
                    // A key that is present with a null value returns true and sets the value to
                    // null; a value type with null stored throws.
                    var reference = (TObject)dictionary[key];
                    value = reference;
                    return true;
                }

                return false;
            }
        }
    }
}
