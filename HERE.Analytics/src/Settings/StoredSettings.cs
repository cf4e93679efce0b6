/*
 * Persists the settings data held in _data to one file in PCLStorage local storage with
 * DataContractSerializer, and reads it back. The shared instance comes lazily from the injection
 * container instead of being built here. Save first awaits _initTask when it is set, then rewrites
 * the whole file; any failure while saving is swallowed. Load takes the opt-out flag from the
 * platform when no file exists yet.
 */
using HERE.Analytics.Util;
using PCLStorage;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace HERE.Analytics.Settings
{
    internal sealed class StoredSettings : BaseSettings
    {
        private const string File = "valtatix_settings";

        /// <summary>
        /// Resolved on first access to Instance, so ISettings must be registered in the container
        /// before then.
        /// </summary>
        private static readonly Lazy<ISettings> LazyInstance = new Lazy<ISettings>(Injection.Resolve<ISettings>);

        public static ISettings Instance
        {
            get { return LazyInstance.Value; }
        }

        protected override async void Save()
        {
            try
            {
                if (_initTask != null)
                {
                    await _initTask;
                }

                IFolder folder = FileSystem.Current.LocalStorage;
                // ReplaceExisting recreates the file, so the stream holds only the newly written
                // object.
                IFile file = await folder.CreateFileAsync(File, CreationCollisionOption.ReplaceExisting);
                using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                {
                    var serializer = new DataContractSerializer(typeof(SettingsData));
                    serializer.WriteObject(stream,  _data);
                }
            }
            catch (Exception)
            {

            }
           
        }

        protected override async Task Load()
        {
            IFolder folder = FileSystem.Current.LocalStorage;
            ExistenceCheckResult checkResult = await folder.CheckExistsAsync(File);
            // With no saved file, the other values in _data stay as they are and only OptOut is
            // seeded from the platform.
            if (checkResult != ExistenceCheckResult.FileExists)
            {
                IPlatformInformationService platformService = Injection.Resolve<IPlatformInformationService>();
                _data.OptOut = platformService.IsNacOptedOut;
                return;
            }

            IFile file = await folder.GetFileAsync(File);
            using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.Read))
            {
                var serializer = new DataContractSerializer(typeof(SettingsData));
                // The as cast gives null instead of throwing when the stream holds another type.
                _data = serializer.ReadObject(stream) as SettingsData;
            }
        }
    }
}
