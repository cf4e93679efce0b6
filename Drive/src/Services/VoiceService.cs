using System;
using System.Collections.Generic;
using System.Linq;
using Drive.Services.Interfaces;
using Nokia.CALTATO;

namespace Drive.Services
{
    /// <summary>
    /// The engine's voice catalog: which voices exist, which are installed, and installing or
    /// removing them. Events are the catalog's own.
    /// </summary>
    public class VoiceService : IVoiceService
    {
        private readonly IVoiceList voiceList;

        public VoiceService()
            : this(ApplicationContext.Nmaa.CreateVoiceList())
        {
        }

        public VoiceService(IVoiceList voiceList)
        {
            this.voiceList = voiceList;
        }

        public event EventHandler<IInstallationEventArgs> CatalogDownloadFinished
        {
            add { voiceList.CatalogDownloadFinished += value; }
            remove { voiceList.CatalogDownloadFinished -= value; }
        }

        public event EventHandler<IInstallationEventArgs> InstallationEventChanged
        {
            add { voiceList.InstallationEventChanged += value; }
            remove { voiceList.InstallationEventChanged -= value; }
        }

        public event PropertyChangedHandler PropertyChanged
        {
            add { voiceList.PropertyChanged += value; }
            remove { voiceList.PropertyChanged -= value; }
        }

        /// <summary>
        /// No catalog yet.
        /// </summary>
        public bool IsEmpty
        {
            get { return !voiceList.Voices.Any(); }
        }

        public bool HasInstalledVoices
        {
            get { return InstalledVoices.Any(); }
        }

        public VoiceList_EngineState State
        {
            get { return voiceList.State; }
        }

        public IEnumerable<IVoice> InstalledVoices
        {
            get { return voiceList.Voices.Where(x => x.InstallationState != VoiceState.NOT_INSTALLED); }
        }

        public IEnumerable<IVoice> NotInstalledVoices
        {
            get { return voiceList.Voices.Where(x => x.InstallationState == VoiceState.NOT_INSTALLED); }
        }

        public int DownloadProgress
        {
            get { return voiceList.DownloadProgress; }
        }

        public IVoice GetVoiceById(int voiceId)
        {
            return voiceList.Voices.FirstOrDefault(x => x.ID == voiceId);
        }

        /// <summary>
        /// The voice of that language code (e.g. "en-GB"), a recorded one before text to speech.
        /// </summary>
        public IVoice GetVoiceByLocale(string locale)
        {
            return voiceList.Voices.Where(x => string.Equals(x.LanguageCode, locale, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.TTS).FirstOrDefault();
        }

        public void UpdateVoiceList()
        {
            voiceList.UpdateCatalog();
        }

        public void InstallVoice(int voiceId)
        {
            voiceList.Install(voiceId);
        }

        public void CancelAllAsyncVoiceRequests()
        {
            voiceList.CancelAll();
        }

        public void DeleteVoice(int voiceId)
        {
            voiceList.Remove(voiceId);
        }
    }
}
