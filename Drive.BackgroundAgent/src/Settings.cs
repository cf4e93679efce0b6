/*
 * Reads, changes and saves entries of the application's isolated-storage settings, guarding each
 * access with one named mutex. Changes go into the in-memory settings dictionary and reach storage
 * only when Save is called, so callers can make several updates and then save once. Every method
 * waits at most 100 ms for the lock; on timeout it gives up and returns the default value, false
 * or false.
 */
using System;
using System.IO.IsolatedStorage;
using System.Threading;

namespace Drive.BackgroundAgent
{
    public static class Settings
    {
        /// <summary>
        /// A named mutex, so code opening the same name in another process gets the same lock; it
        /// starts unowned.
        /// </summary>
        private static Mutex mutex = new Mutex(false, "SettingsMutex");

        public static T GetValue<T>(string key, T defaultValue)
        {
            T value = defaultValue; 

            bool lockAcquired = false;
            try
            {
                try
                {
                    // If waiting throws, the code continues as if it held the lock, and finally
                    // then calls ReleaseMutex.
                    lockAcquired = mutex.WaitOne(100);
                }
                catch (Exception)
                {
                    lockAcquired = true;
                }

                if (lockAcquired)
                {
                    // A missing key yields defaultValue; a lock timeout also yields it, through
                    // the final return.
                    if(IsolatedStorageSettings.ApplicationSettings.TryGetValue<T>(key, out value))
                        return value;
                    else
                        return defaultValue;
                }
            }
            finally
            {
                if (lockAcquired) 
                    mutex.ReleaseMutex();
            }

            return value;
        }

        /// <summary>
        /// Adds the or update value without saving.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the value was changed</returns>
        public static bool AddOrUpdateValueWithoutSaving<T>(string key, T value)
        {
            var valueChanged = false;

            bool lockAcquired = false;
            try
            {
                try
                {
                    lockAcquired = mutex.WaitOne(100);
                }
                catch (Exception)
                {
                    lockAcquired = true;
                }

                if (lockAcquired)
                {
                    IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

                    // If the key exists
                    object valueCur;
                    var hasValue = settings.TryGetValue(key, out valueCur);
                    if (hasValue)
                    {
                        // Equals on a boxed number compares values, but on arrays it compares
                        // references, so storing a new int[] always counts as a change. Null
                        // replacing null is not a change.
                        if ((valueCur != null && !valueCur.Equals(value))
                            || (valueCur == null && value != null))
                        {
                            // If the value has changed
                            valueChanged = true;
                            // Store the new value
                            settings[key] = value;
                        }
                    }
                    // Otherwise create the key.
                    else
                    {
                        valueChanged = true;
                        settings[key] = value;
                    }
                }
            }
            finally
            {
                if (lockAcquired) mutex.ReleaseMutex();
            }

            return valueChanged;
        }

        /// <summary>
        /// Save the settings.
        /// </summary>
        /// <returns><c>true</c> if successful otherwise <c>false</c></returns>
        public static bool Save()
        {
            var written = false;
            var lockAcquired = false;
            try
            {
                try
                {
                    lockAcquired = mutex.WaitOne(100);
                }
                catch (Exception)
                {
                    lockAcquired = true;
                }

                if (lockAcquired)
                {
                    // Returning from inside try still runs finally, so the mutex is released only
                    // after the write finishes.
                    return Save(IsolatedStorageSettings.ApplicationSettings);
                }
            }
            finally
            {
                if (lockAcquired) mutex.ReleaseMutex();
            }

            return written;
        }

        /// <summary>
        /// Any exception from writing to storage is swallowed and reported as false.
        /// </summary>
        private static bool Save(IsolatedStorageSettings settings)
        {
            var written = false;
            try
            {
                settings.Save();
                written = true;
            }
            catch (Exception)
            {
            }

            return written;
        }
       }
}
