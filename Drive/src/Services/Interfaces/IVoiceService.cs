/*
 * Manages navigation voices: it lists installed and not installed voices and finds one by id or
 * locale. It installs and deletes voices by id, and reports catalog download, installation and
 * property changes through events.
 */
using Nokia.CALTATO;
using System;
using System.Collections.Generic;

namespace Drive.Services.Interfaces
{
    public interface IVoiceService
    {
        event EventHandler<IInstallationEventArgs> CatalogDownloadFinished;
        event EventHandler<IInstallationEventArgs> InstallationEventChanged;
        event PropertyChangedHandler PropertyChanged;

        bool IsEmpty { get; }
        bool HasInstalledVoices { get; }

        VoiceList_EngineState State { get; }

        IEnumerable<IVoice> InstalledVoices { get; }
        IEnumerable<IVoice> NotInstalledVoices { get; }

        int DownloadProgress { get; }

        IVoice GetVoiceById(int voiceId);
        IVoice GetVoiceByLocale(string locale);

        void UpdateVoiceList();

        void InstallVoice(int voiceId);
        /// <summary>
        /// Cancels all pending asynchronous voice requests at once, rather than one by id.
        /// </summary>
        void CancelAllAsyncVoiceRequests();
        void DeleteVoice(int voiceId);
    }
}
