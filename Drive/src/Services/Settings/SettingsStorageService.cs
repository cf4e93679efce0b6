/*
 * Serializes access to the application's IsolatedStorageSettings through one named Mutex shared by
 * all instances, waiting at most 100 ms each time. The static constructor loads the settings
 * dictionary once. GetValueOrDefault returns the stored value or the caller's default.
 * AddOrUpdateValue writes only a differing value, then calls Save and reverts the in-memory entry
 * if persisting fails. Save reports failures through SettingsFailedEvent, a disk-full dialog or
 * the application model's state, depending on startup progress. When a wait times out, reads
 * return the default and writes do nothing.
 */
using static Drive.ApplicationContext;
using Drive.Model;
using Drive.Model.Interfaces;
using Drive.Utils;

namespace Drive.Services.Settings
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Threading;
    using Drive.Services.Interfaces;

    public class SettingsStorageService : ISettingsStorageService
    {
        #region Constants

        private const string MutexName = "SettingsMutex";
        /// <summary>
        /// Static, so every instance reads and writes the same dictionary.
        /// </summary>
        private static readonly IsolatedStorageSettings settings;

        #endregion

        #region Events

        public event EventHandler SettingsFailedEvent;

        #endregion

        #region Fields

        /// <summary>
        /// Named, so any code that opens the same name contends for this lock.
        /// </summary>
        private static readonly Mutex mutex;

        #endregion

        #region Constructors

        /// <summary>
        /// If the wait times out, settings are still loaded, without holding the mutex.
        /// </summary>
        static SettingsStorageService()
        {
            // Created unowned; the 100 ms waits take ownership.
            mutex = new Mutex(false, SettingsStorageService.MutexName);
            bool successfulWait = false;
            try
            {
                try
                {
                    successfulWait = mutex.WaitOne(100);
                }
                catch (Exception)
                {
                    // An exception from WaitOne counts as acquired, so the finally block still
                    // calls ReleaseMutex.
                    successfulWait = true; 
                }

                settings = IsolatedStorageSettings.ApplicationSettings;
            }
            finally
            {
                if (successfulWait)
                {
                    mutex.ReleaseMutex();
                }

            }
        }

        #endregion

        #region Methods

        public bool AddOrUpdateValue(string key, object value)
        {
            bool valueChanged = false;
            bool successfulWait = false;
            try
            {
                try
                {
                    successfulWait = mutex.WaitOne(100);
                }
                catch (Exception)
                {
                    successfulWait = true; 
                }
                if (successfulWait)
                {
                    object valueToAttempt;
                    // A value counts as changed when the key is missing, when a stored non-null
                    // value is not Equal to the new one, or when null is replaced by non-null; if
                    // both are null it is unchanged. Example: stored true and new true give false,
                    // and nothing is written.
                    bool valueExisted = settings.TryGetValue(key, out valueToAttempt);
                    valueChanged = !valueExisted 
                        || 
                        (valueToAttempt != null && !valueToAttempt.Equals(value)) 
                        || 
                        (valueToAttempt == null && value != null);
                    if (valueChanged)
                    {
                        // The dictionary is updated before Save because Save persists the whole
                        // dictionary.
                        settings[key] = value;
                        if (!this.Save())
                        {
                            if (valueExisted)
                            {
                                //If updating fails, restore old value so the in memory settings is as in the storage
                                settings[key] = valueToAttempt;
                            }
                            else
                            {
                                //If adding fails, remove the key to restore the same settings as in the storage
                                settings.Remove(key);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (successfulWait)
                {
                    mutex.ReleaseMutex();
                }
            }
            // This value is computed before Save and the Save result does not alter it.
            return valueChanged;
        }

        public T GetValueOrDefault<T>(string key)
        {
            // default(T) gives false for bool, 0.0 for double and null for reference types.
            return this.GetValueOrDefault(key, default(T));
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            T value = defaultValue;
            bool successfulWait = false;

            try
            {
                try
                {
                    successfulWait = mutex.WaitOne(100);
                }
                catch (Exception)
                {
                    //set to successful because the application crashes on the next mutex try. mutex gets 
                    //abdandoned after 100 ms and is not usable afterwards
                    successfulWait = true; 
                }

                if (successfulWait)
                {
                    if (settings != null && settings.Contains(key))
                    {
                        // The stored object is cast directly to T, so a type mismatch throws
                        // InvalidCastException.
                        value = (T)settings[key];
                    }
                }
            }
            finally
            {
                if (successfulWait)
                {
                    mutex.ReleaseMutex();
                }
            }

            return value;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns true only when settings.Save completes. IOException and IsolatedStorageException
        /// are caught, and any other exception propagates.
        /// </summary>
        private bool Save()
        {
            bool valueSaved = false;
            bool exceptionOccured = false;
            try
            {
                settings.Save();
                valueSaved = true;
                exceptionOccured = false;
            }
            catch (IOException)
            {
                //disk full
                valueSaved = false;
                exceptionOccured = true;
            }
            catch (IsolatedStorageException)
            {
                //disk full or similar error
                valueSaved = false;
                exceptionOccured = true;
            }
            finally
            {
                if (exceptionOccured)
                {
                    IApplicationModel model = ApplicationModel.Instance;
                    // After initialization, a subscribed SettingsFailedEvent handles reporting and
                    // receives null args; the dialog appears only when there is no subscriber.
                    // Before initialization, only the state is changed so that startup handles the
                    // error.
                    if (model.AppInitializationState == AppInitializationState.Initialized)
                    {
                        if (this.SettingsFailedEvent != null)
                        {
                            this.SettingsFailedEvent(this, null);
                        }
                        else
                        {
                            CommonDialogHelper.ShowDiskFullErrorDialog(null, null);
                        }
                    }
                    else
                    {
                        model.AppInitializationState = AppInitializationState.ErrorDiskFull;
                    }
                }
            }
            return valueSaved;
        }
        #endregion
    }
}
