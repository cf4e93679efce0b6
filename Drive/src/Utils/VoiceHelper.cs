/*
 * Copies bundled voice assets from the application package into isolated storage and turns IVoice
 * catalog entries into installed or not-installed list items for the UI. The copies are the backup
 * catalog, the "None" voice and the English TTS voice. Each install step is skipped when its
 * target file or directory already exists, so the methods can be called on every start. Language,
 * type and gender labels come from the voice itself, except for zh-TW and zh-HK voices shown under
 * a zh-CN UI culture, which get fixed Simplified Chinese strings instead.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Nokia.CALTATO;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Model.Interfaces;

namespace Drive.Utils
{
    /// <summary>
    /// Helper class that converts voice items to UI items.
    /// </summary>
    public class VoiceHelper
    {
        #region Fields
        /// <summary>
        /// Fixed Id given to the "None" entry built by CreateNoneItem.
        /// </summary>
        public const int NONE_ID = 1055;
        public const int ENGLISH_ID = 10002;
        /// <summary>
        /// IsNoneVoiceInstalled treats the mere existence of this directory as "installed", and
        /// InstallVoice returns early on the same test.
        /// </summary>
        private const string NONE_VOICE_TARGET_DIRECTORY = "diskcache\\voices\\none";
        private const string ENGLISH_VOICE_TARGET_DIRECTORY = "diskcache\\voices\\en-US_female_TTS";

        // Taiwan
        private const string TAIWAN_FOR_SIMPLIFIED_CHINESE = "中文（台湾地区）";
        /// <summary>
        /// These labels replace the voice's own LocalizedLanguage, LocalizedType and
        /// LocalizedGender only when IsTaiwanInChina or IsCantoneseInChina is true.
        /// </summary>
        private const string CANTONESE_FOR_SIMPLIFIED_CHINESE = "粤语";
        private const string RECORDED_IN_SIMPLIFIED_CHINESE = "录音";
        private const string WITH_STREETNAME_IN_SIMPLIFIED_CHINESE = "街道名称播报";
        private const string MALE_IN_SIMPLIFIED_CHINESE = "男";
        private const string FEMALE_IN_SIMPLIFIED_CHINESE = "女";

        #endregion Fields

        #region Methods
        /// <summary>
        /// Copies Voice Backup Catalog to default location from isolatedstorage.
        /// </summary>
        public static void CopyVoiceBackupCatalog()
        {
            // Copies the packaged catalog to "diskcache/voices/voice_catalog.cat" only when that
            // file is absent, so an existing copy is never overwritten.
            const string BACKUP_CATALOG_SRC_SRT = "voice_catalog.cat";
            string source = string.Concat("Assets/Extras/", BACKUP_CATALOG_SRC_SRT);
            string dstDir = "diskcache/voices/";
            string target = string.Concat(dstDir, BACKUP_CATALOG_SRC_SRT);

            Uri uri = new Uri(source, UriKind.Relative);

            try
            {
                using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!isoStore.DirectoryExists(dstDir))
                    {
                        isoStore.CreateDirectory(dstDir);
                    }

                    if (!isoStore.FileExists(target))
                    {
                        // GetResourceStream reads from the application package by relative Uri.
                        // Disposing the StreamReader closes the resource stream after the copy.
                        var resourceStream = Application.GetResourceStream(uri);
                        using (var sr = new StreamReader(resourceStream.Stream))
                        {
                            using (var fs = isoStore.OpenFile(target, FileMode.Create))
                            {
                                // Copies the raw stream bytes directly; the StreamReader is never
                                // read from.
                                resourceStream.Stream.CopyTo(fs);
                            }
                        }
                        resourceStream = null;
                    }
                }
            }
            catch (IOException)
            {
                // An IOException is taken as a full disk and is recorded only while the app has
                // not finished initializing; once it is Initialized, the state is left unchanged.
                // Other exceptions are caught and the method simply returns.
                IApplicationModel app = ApplicationModel.Instance;
                if (app.AppInitializationState != AppInitializationState.Initialized)
                {
                    app.AppInitializationState = AppInitializationState.ErrorDiskFull;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Extracts language information from voice item
        /// </summary>
        /// <param name="v">Voice item</param>
        /// <returns>Language string</returns>
        public static string GetLanguageFromDescription(IVoice v)
        {
            // Keeps the text before the first '-', then before the first '(', then trims. Example:
            // "English (US) - Female" becomes "English (US) ", then "English ", then "English".
            string res = v.Description;

            var pos = res.IndexOf('-');
            if (pos >= 0)
            {
                res = res.Substring(0, pos);
            }

            pos = res.IndexOf('(');
            if (pos >= 0)
            {
                res = res.Substring(0, pos);
            }

            return res.Trim();
        }

        /// <summary>
        /// Indicates if the voice item supports important US.
        /// </summary>
        /// <param name="v">Voice item</param>
        /// <returns>True if important US is supported, false otherwise.</returns>
        public static bool SupportsImpUS(IVoice v)
        {
            // A null voice counts as supporting the feature. Otherwise only bit 0 of Features
            // matters: 5 gives true, 4 gives false.
            if (v == null) return true;
            return (v.Features & 1) == 1;
        }

        /// <summary>
        /// Returns True if "None" voice is installed in default location under isolatedstorage.
        /// </summary>
        /// <returns></returns>
        public static bool IsNoneVoiceInstalled()
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return file.DirectoryExists(NONE_VOICE_TARGET_DIRECTORY);
            }
        }

        public static void InstallNoneVoice()
        {
            // Paths are relative to the source directory. An entry containing a backslash is
            // copied into a matching subdirectory under the target.
            string[] files =
            {
                "config.lua",
                "skin_none.lua",
                "none\\beep",
                "none\\g5war_speed_limit_soft4edit9",
                "none\\pilot"
            };
            InstallVoice("Assets\\Extras\\noneVoice", NONE_VOICE_TARGET_DIRECTORY, files);
        }

        public static void InstallEnglishVoice()
        {
            string[] files =
            {
                "common.lua",
                "skin_en-US_female_TTS.lua",
                "platform_format.lua",
                "prompts_en-US_TTS.lua",
                "ruleset_en-US_TTS.lua",
                "en-US_female_TTS\\beep16K.wav",
                "en-US_female_TTS\\speeding_beep16K.wav",
            };
            InstallVoice("Assets\\Extras\\en-US_female_TTS", ENGLISH_VOICE_TARGET_DIRECTORY, files);
        }

        private static void InstallVoice(string sourceDirectory, string targetDirectory, string[] files)
        {
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The target directory is created before any file is copied, so an interrupted
                // copy still leaves the directory in place and later calls return here without
                // re-checking files.
                if (isoStore.DirectoryExists(targetDirectory))
                {
                    return;
                }
                isoStore.CreateDirectory(targetDirectory);
                
                foreach (string file in files)
                {
                    string source = string.Concat(sourceDirectory, '\\', file);
                    string target = targetDirectory;
                    // Example: "none\\beep" yields subdirectory "none". The file is copied from
                    // "Assets\\Extras\\noneVoice\\none\\beep" into
                    // "diskcache\\voices\\none\\none", which is created first if needed.
                    string subDirectory = GetDirectoryPath(file);
                    bool hasSubDirectory = subDirectory != null;
                    if (hasSubDirectory)
                    {
                        target = string.Concat(target, '\\', subDirectory);
                        if (!isoStore.DirectoryExists(target))
                        {
                            isoStore.CreateDirectory(target);
                        }
                    }
                    FwUtils.CopyFileToIsolatedStorage(source, target, false);
                }
            }
        }

        public static NotInstalledVoiceItem CreateVoiceItem(IVoice voiceItem)
        {
            // FileSize joins DownloadSizeMB with the localized MB unit string. PopulateItem
            // accepts this item because NotInstalledVoiceItem is passed where an
            // InstalledVoiceItem is expected.
            var item = new NotInstalledVoiceItem()
            {
                FileSize = string.Format("{0}{1}", voiceItem.DownloadSizeMB, Drive.Common.Assets.i18n.StringResources.wp7_drive_unit_mb)
            };
            PopulateItem(voiceItem, item);
            //Keep this subtitle for not-installed item as a backup for ourselves to show the version later.
            item.InitialSubtitle = item.SubTitle;
            return item;
        }

        public static InstalledVoiceItem CreateVoiceItem(IVoice voiceItem, bool isSelected)
        {
            var item = new InstalledVoiceItem() { IsChecked = isSelected };
            PopulateItem(voiceItem, item);
            return item;
        }

        public static InstalledVoiceItem CreateNoneItem(bool isSelected)
        {
            // Built without an IVoice, so it has no subtitle or gender, is never TTS and never
            // shows an update.
            return new InstalledVoiceItem()
            {
                Id = NONE_ID,
                Title = Drive.Common.Assets.i18n.StringResources.wp7_drive_voice_none,
                SubTitle = null,
                GenderString = null,
                IsTTS = false,
                IsChecked = isSelected,
                HasUpdate = false
            };
        }

        public static String GetLocalizedLanguage(IVoice v)
        {
            if (IsTaiwanInChina(v.LanguageCode))
            {
                return TAIWAN_FOR_SIMPLIFIED_CHINESE;
            }
            if (IsCantoneseInChina(v.LanguageCode))
            {
                return CANTONESE_FOR_SIMPLIFIED_CHINESE;
            }
            return v.LocalizedLanguage;
        }

        public static String GetLocalizedType(IVoice v)
        {
            if (!IsTaiwanInChina(v.LanguageCode) && !IsCantoneseInChina(v.LanguageCode))
            {
                return v.LocalizedType;
            }
            return GetLocalizedTypeSimplifiedChinese(v);
        }

        private static String GetLocalizedGender(IVoice v)
        {
            if (!IsTaiwanInChina(v.LanguageCode) && !IsCantoneseInChina(v.LanguageCode))
            {
                return v.LocalizedGender;
            }
            return GetLocalizedGenderSimplifiedChinese(v);
        }

        private static void PopulateItem(IVoice voiceItem, InstalledVoiceItem item)
        {
            // Only the VoiceState.Updated installation state marks the item as having an update.
            bool hasUpdate = voiceItem.InstallationState == VoiceState.Updated;
            item.Id = voiceItem.ID;
            item.Title = GetLocalizedLanguage(voiceItem);
            item.SubTitle = GetLocalizedType(voiceItem);
            item.GenderString = GetLocalizedGender(voiceItem);
            item.IsTTS = voiceItem.TTS;
            item.HasUpdate = hasUpdate;
        }

        private static bool IsTaiwanInChina(string languageCode)
        {
            // Both conditions are required: a zh-TW voice under any UI culture other than zh-CN
            // keeps its own labels.
            return languageCode == "zh-TW" && System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN";
        }

        private static bool IsCantoneseInChina(string languageCode)
        {
            return languageCode == "zh-HK" && System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN";
        }

        private static String GetLocalizedTypeSimplifiedChinese(IVoice v)
        {
            // Under the Chinese override, the type label depends only on TTS: non-TTS voices get
            // RECORDED_IN_SIMPLIFIED_CHINESE, and TTS voices get
            // WITH_STREETNAME_IN_SIMPLIFIED_CHINESE.
            if (!v.TTS)
            {
                return RECORDED_IN_SIMPLIFIED_CHINESE;
            }
            return WITH_STREETNAME_IN_SIMPLIFIED_CHINESE;
        }

        private static String GetLocalizedGenderSimplifiedChinese(IVoice v)
        {
            // Any gender value other than Female, including an unset one, gets the male label.
            if (v.Gender != GenderType.Female)
            {
                return MALE_IN_SIMPLIFIED_CHINESE;
            }
            return FEMALE_IN_SIMPLIFIED_CHINESE;
        }

        /// <summary>
        /// Returns everything before the last backslash, so "a\\b\\c" gives "a\\b". A path with no
        /// backslash gives null, which InstallVoice reads as "no subdirectory".
        /// </summary>
        private static string GetDirectoryPath(string path)
        {
            const char delimiter = '\\';
            bool containsDirectory = path.Contains(delimiter);
            if (!containsDirectory)
            {
                return null;
            }
            return path.Substring(0, path.LastIndexOf(delimiter));
        }
        #endregion Methods
    }
}
