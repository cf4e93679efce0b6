// Stand-in for the vendor map engine: the voice list; a voice is installed as a folder under PHONE_ISOLATED_STORAGE/voices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Nokia.CALTATO
{
    public interface IVoice
    {
        int ID { get; }
        string LanguageCode { get; }
        string LanguageName { get; }
        string Description { get; }
        GenderType Gender { get; }
        bool TTS { get; }
        /// <summary>Feature bits: 1 = speaks imperial US units.</summary>
        int Features { get; }
        float DownloadSizeMB { get; }
        float InstallSizeMB { get; }
        VoiceState InstallationState { get; }
        string LocalizedGender { get; }
        string LocalizedLanguage { get; }
        string LocalizedType { get; }
        string GetLocalizedLanguage();
        string GetLocalizedType();
    }

    internal class Voice : IVoice
    {
        public int ID { get; set; }
        public string LanguageCode { get; set; }
        public string LanguageName { get { return new CultureInfo(LanguageCode).EnglishName; } }
        public string Description { get { return LanguageName + (TTS ? " (text to speech)" : string.Empty); } }
        public GenderType Gender { get; set; }
        public bool TTS { get; set; }
        public int Features { get { return LanguageCode.StartsWith("en-") ? 1 : 0; } }
        public float DownloadSizeMB { get { return TTS ? 12.5f : 3.2f; } }
        public float InstallSizeMB { get { return TTS ? 25f : 6.4f; } }
        public VoiceState InstallationState { get { return Directory.Exists(VoiceList.FolderOf(ID)) ? VoiceState.INSTALLED : VoiceState.NOT_INSTALLED; } }
        public string LocalizedGender { get { return Gender == GenderType.Female ? "female" : "male"; } }
        public string LocalizedLanguage { get { return new CultureInfo(LanguageCode).NativeName; } }
        public string LocalizedType { get { return TTS ? "text to speech" : "voice"; } }
        public string GetLocalizedLanguage() { return LocalizedLanguage; }
        public string GetLocalizedType() { return LocalizedType; }
    }

    public interface IInstallationEventArgs
    {
        int VoiceId { get; }
        VoiceList_InstallationEvent Event { get; }
        VoiceList_Error Error { get; }
    }

    internal class InstallationEventArgs : IInstallationEventArgs
    {
        public int VoiceId { get; set; }
        public VoiceList_InstallationEvent Event { get; set; }
        public VoiceList_Error Error { get; set; }
    }

    public interface IVoiceList
    {
        VoiceList_EngineState State { get; }
        IList<IVoice> Voices { get; }
        int DownloadProgress { get; }
        event EventHandler<IInstallationEventArgs> InstallationEventChanged;
        event EventHandler<IInstallationEventArgs> CatalogDownloadFinished;
        event PropertyChangedHandler PropertyChanged;
        void UpdateCatalog();
        void Install(int voiceId);
        void Remove(int voiceId);
        void CancelAll();
    }

    /// <summary>
    /// The catalog of voices (a fixed set of languages, recorded and text to speech). Installing
    /// writes the voice's folder under PHONE_ISOLATED_STORAGE/voices, removing deletes it.
    /// </summary>
    public class VoiceList : IVoiceList
    {
        private static readonly string[] Languages = { "en-US", "en-GB", "de-DE", "fr-FR", "es-ES", "it-IT", "fi-FI", "zh-CN" };
        private readonly List<IVoice> voices;
        private VoiceList_EngineState state = VoiceList_EngineState.VL_EN_IDLE;
        private bool cancelled;

        public VoiceList()
        {
            voices = new List<IVoice>();
            for (int i = 0; i < Languages.Length; i++)
            {
                voices.Add(new Voice { ID = 100 + i, LanguageCode = Languages[i], Gender = i % 2 == 0 ? GenderType.Female : GenderType.Male });
                voices.Add(new Voice { ID = 200 + i, LanguageCode = Languages[i], Gender = GenderType.Female, TTS = true });
            }
        }

        internal static string FolderOf(int voiceId)
        {
            var root = Environment.GetEnvironmentVariable("PHONE_ISOLATED_STORAGE");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Directory.GetCurrentDirectory(), "IsolatedStorage");
            return Path.Combine(root, "voices", voiceId.ToString(CultureInfo.InvariantCulture));
        }

        public VoiceList_EngineState State { get { return state; } }
        public IList<IVoice> Voices { get { return voices; } }
        public int DownloadProgress { get; private set; }
        public event EventHandler<IInstallationEventArgs> InstallationEventChanged;
        public event EventHandler<IInstallationEventArgs> CatalogDownloadFinished;
        public event PropertyChangedHandler PropertyChanged;

        public void UpdateCatalog()
        {
            Runtime.Background(() => { var h = CatalogDownloadFinished; if (h != null) h(this, new InstallationEventArgs { Event = VoiceList_InstallationEvent.Finished }); });
        }

        /// <summary>Installs in the background: progress 0..100, then the voice's folder and a finished event.</summary>
        public void Install(int voiceId)
        {
            var voice = voices.FirstOrDefault(v => v.ID == voiceId);
            cancelled = false;
            Runtime.Background(() =>
            {
                if (voice == null) { Raise(voiceId, VoiceList_InstallationEvent.VL_INSTALLATION_EVENT_FINISHED, VoiceList_Error.VL_ERROR_NOT_FOUND); return; }
                SetState(VoiceList_EngineState.VL_EN_INSTALLING);
                Raise(voiceId, VoiceList_InstallationEvent.InstallationStarted, VoiceList_Error.None);
                for (int p = 0; p <= 100 && !cancelled; p += 25) { DownloadProgress = p; Changed("DownloadProgress"); }
                if (!cancelled)
                {
                    Raise(voiceId, VoiceList_InstallationEvent.VL_INSTALLATION_EVENT_PHRASESINSTALLING, VoiceList_Error.None);
                    var folder = FolderOf(voiceId);
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "voice.conf"), "language=" + voice.LanguageCode + "\ntts=" + voice.TTS + "\n");
                }
                SetState(VoiceList_EngineState.VL_EN_IDLE);
                Raise(voiceId, VoiceList_InstallationEvent.VL_INSTALLATION_EVENT_FINISHED, VoiceList_Error.None);
            });
        }

        public void Remove(int voiceId)
        {
            var folder = FolderOf(voiceId);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Changed("Voices");
        }

        public void CancelAll() { cancelled = true; }

        private void SetState(VoiceList_EngineState value) { state = value; Changed("State"); }

        private void Raise(int voiceId, VoiceList_InstallationEvent e, VoiceList_Error error)
        {
            var h = InstallationEventChanged;
            if (h != null) h(this, new InstallationEventArgs { VoiceId = voiceId, Event = e, Error = error });
        }

        private void Changed(string name) { var h = PropertyChanged; if (h != null) h(name); }
    }
}
