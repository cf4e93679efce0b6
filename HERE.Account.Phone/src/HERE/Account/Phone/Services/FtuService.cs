/*
 * Tracks two first-run flags, first-time use and terms acceptance, which persist in isolated
 * storage application settings, and two notice flags that live only in memory and start true. Each
 * persisted property reads through GetBooleanLocalSetting with its own default and writes through
 * SetBooleanLocalSetting, which adds or overwrites the entry and saves it at once. Both helpers
 * take one static lock and swallow storage exceptions, so a failed read yields the default and a
 * failed write is lost without notice. FinishAccountFlow and AcceptTerms are the only writers, and
 * each only ever moves its flag in one direction.
 */
using System.IO.IsolatedStorage;
using HERE.Account.Common.Services;

namespace HERE.Account.Phone.Services
{
    /// <summary>
    /// Implementation of <see cref="IFtuService"/> that keeps its flags in the application settings.
    /// </summary>
    public class FtuService : IFtuService
    {
        private const string SettingsKeyWasTermsAccepted = "was_app_terms_accepted_after_reset";
        private const string SettingsKeyWasAppFirstTimeUse = "was_app_is_ftu_after_eol";

        private static readonly object SettingsLock = new object();

        private readonly AccountConfiguration _serviceConfig;
        private readonly IVaultService _vaultService;

        /// <inheritdoc />
        public bool IsFirstTimeUse
        {
            // Defaults to true, so a device with no stored entry counts as first-time use until
            // FinishAccountFlow stores false.
            get { return GetBooleanLocalSetting(SettingsKeyWasAppFirstTimeUse, true); }
            private set { SetBooleanLocalSetting(SettingsKeyWasAppFirstTimeUse, value); }
        }

        /// <inheritdoc />
        public bool IsTermsAccepted
        {
            // Defaults to false, so terms count as accepted only after AcceptTerms has stored
            // true.
            get { return GetBooleanLocalSetting(SettingsKeyWasTermsAccepted, false); }
            private set { SetBooleanLocalSetting(SettingsKeyWasTermsAccepted, value); }
        }

        /// <inheritdoc />
        public bool IsAnalyticsSettingShownInNotices { get; set; }

        /// <inheritdoc />
        public bool IsProbeSettingShownInNotices { get; set; }

        public FtuService(AccountConfiguration config, IVaultService vaultService)
        {
            _serviceConfig = config;
            _vaultService = vaultService;

            IsAnalyticsSettingShownInNotices = true;
            IsProbeSettingShownInNotices = true;
        }

        /// <inheritdoc />
        public void FinishAccountFlow()
        {
            IsFirstTimeUse = false;
        }

        /// <inheritdoc />
        public void AcceptTerms()
        {
            IsTermsAccepted = true;
        }

        #region Local Storage Management

        private static bool GetBooleanLocalSetting(string name, bool defaultValue)
        {
            // Shares SettingsLock with the writer, so a read never runs alongside an add or save
            // from another thread.
            lock (SettingsLock)
            {
                try
                {
                    bool value;
                    if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(name, out value))
                    {
                        return value;
                    }

                    return defaultValue;
                }
                catch (System.Exception)
                {
                    return defaultValue;
                }
            }
        }

        private static void SetBooleanLocalSetting(string name, bool value)
        {
            lock (SettingsLock)
            {
                try
                {
                    var settings = IsolatedStorageSettings.ApplicationSettings;
                    // Picks between overwrite and Add because Add throws on a key that already
                    // exists.
                    if (settings.Contains(name))
                    {
                        settings[name] = value;
                    }
                    else
                    {
                        settings.Add(name, value);
                    }

                    // Persists the change at once; if this throws, the catch below drops the error
                    // and the stored flag keeps its old value.
                    settings.Save();
                }
                catch (System.Exception)
                {
                }
            }
        }

        #endregion
    }
} 
