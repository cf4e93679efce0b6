/*
 * Runs the first-run voice download page. It suggests a voice from the UI culture, lets the user
 * pick another on the selection page, installs it through the voice service, and moves the page
 * between the Initial, Download, Completed and Skipped states. The chosen voice ID travels between
 * this page and the selection page through ApplicationModel.Instance.FTUSelectedVoice, where -1
 * means no choice has been made. StartVoiceInstallation subscribes to the voice service's events,
 * and every exit path (completion, error or cancel) unsubscribes before doing anything else. The
 * page state is saved under a PageState key on navigate-from and restored on navigate-to.
 */
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Common;
using Drive.Pages.Interfaces.FTU;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages.FTU
{
    using Drive.Presenters.CommonActions;
    using Nokia.CALTATO;
    using UnitSystem = Drive.Entities.UnitSystem;

    public class VoiceInstallationPagePresenter : ApplicationPagePresenter
    {
        private IVoiceInstallationPage voiceInstallationPage;

        private IVoiceService voiceService;
        private IAnalyticsService analytics;
        private IAppSettingsService appSettings;
        private ILicenseService license;
        /// <summary>
        /// Can be null when no voice matches. SetSelectedVoice then disables the download button,
        /// so the handlers that read selectedVoice.ID rely on that button being disabled.
        /// </summary>
        private IVoice selectedVoice;
        /// <summary>
        /// Computed once in Setup and used only as the "VoiceDefault" analytics value, even after
        /// the user picks another voice.
        /// </summary>
        private IVoice defaultVoice;

        public override void Setup(IPage page)
        {
            voiceInstallationPage = (IVoiceInstallationPage)page;

            voiceInstallationPage.PageTitleText = ApplicationService.ProductNameCapital;
            voiceInstallationPage.SetPageState(VoiceInstallationPageState.Initial);

            analytics = ApplicationContext.Services.Analytics;
            voiceService = ApplicationContext.Services.Voice;
            appSettings = ApplicationContext.Services.AppSettings;
            license=ApplicationContext.Services.LicenseService;
            voiceInstallationPage.NavigatedTo += OnNavigatedTo;
            voiceInstallationPage.NavigatedFrom += OnNavigatedFrom;
            voiceInstallationPage.SelectVoiceButtonClick += OnSelectVoiceButtonClicked;
            voiceInstallationPage.RightButtonClick += OnRightButtonClicked;
            voiceInstallationPage.LeftButtonClick += OnLeftButtonClicked;
            voiceInstallationPage.BackKeyPress += OnBackKeyPress;
            voiceInstallationPage.RetryInstallation += OnRetryInstallation;
            voiceInstallationPage.ManageMapsClick += OnManageMapsClicked;

            // The suggestion is stored before the first navigation so analytics can report it.
            // OnNavigatedTo may replace selectedVoice later.
            defaultVoice = GetSuggestedVoice();
            SetSelectedVoice(defaultVoice);
        }

        /// <summary>
        /// Retry after an error goes through the same path as the first attempt, including the
        /// connectivity check.
        /// </summary>
        private void OnRetryInstallation(object sender, EventArgs e)
        {
            StartVoiceInstallation();
        }

        private void OnRightButtonClicked(object sender, EventArgs e)
        {
            StartVoiceInstallation();
        }

        /// <summary>
        /// The left button does different things in each state. From Initial it only moves to
        /// Skipped. From Completed or Skipped it leaves the first-run flow for the default page.
        /// From Download it goes back to Initial and cancels the install.
        /// </summary>
        private void OnLeftButtonClicked(object sender, EventArgs e)
        {
            switch (voiceInstallationPage.CurrentState)
            {
                case VoiceInstallationPageState.Initial:
                    voiceInstallationPage.SetPageState(VoiceInstallationPageState.Skipped);
                    break;
                case VoiceInstallationPageState.Completed:
                case VoiceInstallationPageState.Skipped:
                    if (voiceInstallationPage.CurrentState == VoiceInstallationPageState.Completed)
                    {
                        IGuidanceSettingsService guidanceSettingsService = ApplicationContext.Services.GuidanceSettings;
                        // A Completed page whose guidance voice no longer matches the selected
                        // voice does not navigate away. It disables download, clears the back
                        // stack and cancels, which deletes the selected voice.
                        bool voiceIsEqual = guidanceSettingsService.NavigationVoice == selectedVoice.ID;

                        if (voiceIsEqual == false)
                        {
                            voiceInstallationPage.EnableDownloadButton(false);
                            NavigationHelper.RemoveAllBackEntries();
                            CancelVoiceInstallation();
                            return;
                        }
                    }
                    else
                    {
                        #region SkipVoiceDownload
                        IAppSettingsService appSettingsServices = ApplicationContext.Services.AppSettings;
                        appSettingsServices.FTUVoiceDownloadDone = true;
                        // The flag is read back right after it is set. Analytics are logged and
                        // the code navigates on only if the stored value is true; otherwise the
                        // page stays and the install is cancelled.
                        bool voiceDownloadDone = appSettingsServices.FTUVoiceDownloadDone;

                        if (voiceDownloadDone)
                        {
                            appSettingsServices.FTUVoiceDownloadDone = true;
                            var parameters = new Dictionary<string, string>()
                            {
                                {"VoiceDefault", defaultVoice != null ? defaultVoice.ToReadableString() : "null"},
                                {"VoiceDownloaded", "Skipped"}
                            };
                            analytics.LogEvent("FTU_VoiceDownloaded", parameters: parameters);
                        }
                        else
                        {
                            voiceInstallationPage.EnableDownloadButton(false);
                            NavigationHelper.RemoveAllBackEntries();
                            CancelVoiceInstallation();
                            return;
                        }
                        #endregion
                    }

                    // Clearing the ID means a later visit to this page falls back to the suggested
                    // voice in OnNavigatedTo.
                    if (ApplicationModel.Instance.FTUSelectedVoice != -1)
                    {
                        ApplicationModel.Instance.FTUSelectedVoice = -1;
                    }
                    // The back stack is cleared after navigating, so Back cannot return into the
                    // first-run pages.
                    NavigationHelper.NavigateToDefault(voiceInstallationPage.Uri);
                    NavigationHelper.RemoveAllBackEntries();

                    break;
                case VoiceInstallationPageState.Download:
                    voiceInstallationPage.SetPageState(VoiceInstallationPageState.Initial);
                    CancelVoiceInstallation();
                    break;
            }
        }

        private void OnSelectVoiceButtonClicked(object sender, EventArgs e)
        {
            string voiceListPage = "/Pages/FTU/VoiceSelectionPage.xaml";
            // The current query string is forwarded unchanged to the selection page.
            NavigationHelper.Navigate(voiceListPage, voiceInstallationPage.NavigationContext.QueryString);
        }

        /// <summary>
        /// The voice is chosen first, then the saved page state is restored, then that state is
        /// reconciled with what the voice service is actually doing.
        /// </summary>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            int actualVoiceId;
            if (ApplicationModel.Instance.FTUSelectedVoice != -1)
            {
                actualVoiceId = ApplicationModel.Instance.FTUSelectedVoice;
                // Set when the selection page stored a choice. A lookup that yields null disables
                // the download button through SetSelectedVoice.
                IVoice actualVoice = voiceService.GetVoiceById(actualVoiceId);
                SetSelectedVoice(actualVoice);
            }
            else
            {
                SetSelectedVoice(GetSuggestedVoice());
                // Stores the suggestion's ID, or -1 if none was found, so the selection page can
                // scroll to it.
                ApplicationModel.Instance.FTUSelectedVoice = selectedVoice == null ? -1 : selectedVoice.ID;
            }
            UpdateSelectVoiceButtonContent();
            UpdateNoneTTSMessageVisibility();

            VoiceInstallationPageState pageState;
            // The key is missing on a first visit and holds an enum name saved by OnNavigatedFrom.
            // A missing key or unparsable text keeps the state set in Setup.
            if (voiceInstallationPage.PageState.ContainsKey("voiceInstallationPageState")
                && Enum.TryParse(voiceInstallationPage.PageState["voiceInstallationPageState"] as string, out pageState))
            {
                voiceInstallationPage.SetPageState(pageState);
            }

            // Installing shows the fixed installing text, and Downloading refreshes the progress
            // bar. A restored Download state while the service is doing neither is stale, so the
            // page is reset to Initial and the install cancelled.
            if (voiceService.State == VoiceList_EngineState.Installing)
            {
                SetInstallingSubtitle();
            }
            else
            {
                if (voiceService.State == VoiceList_EngineState.Downloading)
                {
                    UpdateDownloadProgress();
                }
                else if (voiceInstallationPage.CurrentState == VoiceInstallationPageState.Download)
                {
                    voiceInstallationPage.SetPageState(VoiceInstallationPageState.Initial);
                    CancelVoiceInstallation();
                }
            }
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            // Stored as the enum name because OnNavigatedTo parses it back with Enum.TryParse.
            voiceInstallationPage.PageState["voiceInstallationPageState"] = voiceInstallationPage.CurrentState.ToString();
        }

        /// <summary>
        /// Back from Skipped or Download returns to Initial and cancels the navigation, and
        /// Download also cancels the install. In any other state Back goes ahead and the stored
        /// voice choice is cleared.
        /// </summary>
        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            if (voiceInstallationPage.CurrentState == VoiceInstallationPageState.Skipped)
            {
                voiceInstallationPage.SetPageState(VoiceInstallationPageState.Initial);
                e.Cancel = true;
            }
            else if (voiceInstallationPage.CurrentState == VoiceInstallationPageState.Download)
            {
                voiceInstallationPage.SetPageState(VoiceInstallationPageState.Initial);
                CancelVoiceInstallation();
                e.Cancel = true;
            }
            else
            {
                if (ApplicationModel.Instance.FTUSelectedVoice != -1)
                {
                    ApplicationModel.Instance.FTUSelectedVoice = -1;
                }
            }
        }

        private void OnInstallationEventChanged(object sender, IInstallationEventArgs e)
        {
            // Any error takes precedence over the event kind. Events other than started and
            // completed are ignored.
            if (e.Error != VoiceList_Error.None)
            {
                ProcessError();
            }
            else
            {
                switch (e.Event)
                {
                    case VoiceList_InstallationEvent.InstallationStarted:
                        SetInstallingSubtitle();
                        break;
                    case VoiceList_InstallationEvent.InstallationCompleted:
                        ProcessInstallationFinished();
                        break;
                }
            }
        }

        private void OnPropertyChanged(string propName)
        {
            // Only changes to DownloadProgress matter here; all other property names are ignored.
            if (propName == "DownloadProgress")
            {
                UpdateDownloadProgress();
            }
        }

        private void OnManageMapsClicked(object sender, EventArgs e)
        {
            analytics.LogEvent("FTU_ManageMaps");
            OpenMapTaskAction action = new OpenMapTaskAction();
            action.OpenMapDownloaderTask();
        }

        /// <summary>
        /// Unsubscribes first so no later progress update can overwrite the completed page. It then
        /// writes the voice and the done flag and reads both back. The page reaches Completed only
        /// if both stuck; otherwise it stays in its current state.
        /// </summary>
        private void ProcessInstallationFinished()
        {
            voiceService.InstallationEventChanged -= OnInstallationEventChanged;
            voiceService.PropertyChanged -= OnPropertyChanged;

            IGuidanceSettingsService guidanceSettingService = ApplicationContext.Services.GuidanceSettings;
            guidanceSettingService.NavigationVoice = selectedVoice.ID;

            IAppSettingsService appSettingService = ApplicationContext.Services.AppSettings;
            appSettingService.FTUVoiceDownloadDone = true;

            bool voiceIsCorrect = guidanceSettingService.NavigationVoice == selectedVoice.ID;
            bool voiceDownloadFlagIsCorrect = appSettingService.FTUVoiceDownloadDone;

            if (voiceIsCorrect && voiceDownloadFlagIsCorrect)
            {
                // For example, with units set to ImperialUS and a voice that VoiceHelper reports
                // as lacking US imperial support, units are switched to ImperialUK.
                if (IsImpUsConflict())
                {
                    appSettingService.Unit = UnitSystem.ImperialUK;
                }

                var parameters = new Dictionary<string, string>
                { 
                    { "VoiceDefault", defaultVoice != null ? defaultVoice.ToReadableString() : "null" },
                    { "VoiceDownloaded", selectedVoice != null ? selectedVoice.ToReadableString() : "null" }
                };
                analytics.LogEvent("FTU_VoiceDownloaded", parameters: parameters);

                voiceInstallationPage.SetPageState(VoiceInstallationPageState.Completed);
            }
        }

        private void SetInstallingSubtitle()
        {
            // Progress handling is dropped so later DownloadProgress changes cannot replace the
            // installing text on the full (100) bar.
            voiceService.PropertyChanged -= OnPropertyChanged;
            string text = StringResources.wp7_drive_installing_voice_not;
            voiceInstallationPage.UpdateDownloadProgress(100, text);
        }

        private void UpdateSelectVoiceButtonContent()
        {
            // With no voice the button texts are left as they were.
            if (selectedVoice != null)
            {
                string voiceTitle = selectedVoice.GetLocalizedLanguage();
                string voiceType = selectedVoice.GetLocalizedType();
                // The size is the number followed by the localized unit string, for example 12 and
                // the unit text.
                string voiceSize = selectedVoice.DownloadSizeMB + StringResources.wp7_drive_unit_mb;
                voiceInstallationPage.SelectVoiceButtonTitleText = voiceTitle;
                voiceInstallationPage.SelectVoiceButtonSubTitleText = voiceType;
                voiceInstallationPage.SelectVoiceButtonSizeText = voiceSize;
            }
        }

        private void UpdateNoneTTSMessageVisibility()
        {
            bool showMessage = false;

            if (selectedVoice != null)
            {
                // The message shows only for a known voice that is not TTS. With no voice it is
                // hidden.
                showMessage = !selectedVoice.TTS;
            }

            voiceInstallationPage.ShowNoneTTSMessage = showMessage;
        }

        private void UpdateDownloadProgress()
        {
            double progress = voiceService.DownloadProgress;
            // The same value feeds both the bar and the formatted percentage text.
            string progressText = String.Format(StringResources.wp7_drive_downloading_persentage_voice_not, progress);
            voiceInstallationPage.UpdateDownloadProgress(progress, progressText);
        }

        private void StartVoiceInstallation()
        {
            // With no connection the page stays in Initial, and nothing is subscribed or
            // requested.
            if (!ApplicationContext.Services.NetworkInfo.IsConnectionAvaliable())
            {
                voiceInstallationPage.ShowNoConnectionDialog();
                voiceInstallationPage.SetPageState(VoiceInstallationPageState.Initial);
                return;
            }

            voiceInstallationPage.SetPageState(VoiceInstallationPageState.Download);
            // Handlers are attached before InstallVoice so events raised during the call are not
            // missed. Each exit path detaches them again.
            voiceService.InstallationEventChanged += OnInstallationEventChanged;
            voiceService.PropertyChanged += OnPropertyChanged;

            voiceService.InstallVoice(selectedVoice.ID);
        }

        /// <summary>
        /// Cancels all pending voice requests, not just this install, and deletes the selected
        /// voice's data by ID.
        /// </summary>
        public void CancelVoiceInstallation()
        {
            voiceService.InstallationEventChanged -= OnInstallationEventChanged;
            voiceService.PropertyChanged -= OnPropertyChanged;

            voiceService.CancelAllAsyncVoiceRequests();
            voiceService.DeleteVoice(selectedVoice.ID);
        }

        private void ProcessError()
        {
            voiceService.InstallationEventChanged -= OnInstallationEventChanged;
            voiceService.PropertyChanged -= OnPropertyChanged;

            // The bar and text are reset to 0 so a retry starts from empty.
            string progressText = String.Format(StringResources.wp7_drive_downloading_persentage_voice_not, 0d);
            voiceInstallationPage.UpdateDownloadProgress(0, progressText);

            if (IsOutOfMemoryError())
            {
                voiceInstallationPage.ShowMemoryFullErrorDialog();
            }
            else
            {
                voiceInstallationPage.ShowInstalationErrorDialog();
            }
        }

        private bool IsOutOfMemoryError()
        {
            bool isOutOfMemoryError = false;

            // Adds the download and install sizes and converts MB to bytes. For example, 50 + 120
            // = 170 MB gives 178,257,920 bytes, which is then compared with the isolated store's
            // free space.
            float requiredVoiceSizeBytes = ((selectedVoice.DownloadSizeMB + selectedVoice.InstallSizeMB) * 1024) * 1024;
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isOutOfMemoryError = isoStore.AvailableFreeSpace < requiredVoiceSizeBytes ? true : false;
            }

            return isOutOfMemoryError;
        }

        private bool IsImpUsConflict()
        {
            bool imperialUsConflict = false;
            UnitSystem selectedUnits = appSettings.Unit;

            if (selectedUnits != UnitSystem.ImperialUS)
            {
                imperialUsConflict = false; //logical fallacy - if the user's unit isn't imperial-us here in the first place, then there isn't even a chance of a conflict
            }
            else
            {
                // A conflict exists only when units are ImperialUS and the selected voice lacks
                // support for them.
                imperialUsConflict = !VoiceHelper.SupportsImpUS(selectedVoice);
            }

            return imperialUsConflict;
        }

        /// <summary>
        /// Tries to get language voice for current locale. If not found tries a mapped locale or returns english voice.
        /// </summary>
        /// <returns>Voice for downloading</returns>
        private IVoice GetSuggestedVoice()
        {
            // The full culture name is used for an exact locale lookup.
            string currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
            IVoice voice = voiceService.GetVoiceByLocale(currentLanguage);

            if (voice == null)
            {
                string voiceLocale = null;

                // The mapped locales are matched as exact strings. Every other culture falls back
                // to en-GB.
                if (currentLanguage == "fil-PH")
                    voiceLocale = "tl-PH";
                else if (currentLanguage == "sr-Latn-CS")
                    voiceLocale = "sr-RS";
                else if (currentLanguage == "nb-NO")
                    voiceLocale = "no-NO";
                else
                    voiceLocale = "en-GB"; // english is fall-back language

                // The result can still be null, which disables the download button.
                voice = voiceService.GetVoiceByLocale(voiceLocale);
            }

            return voice;
        }

        private void SetSelectedVoice(IVoice voice)
        {
            // Keeps the download button in step with whether a voice is selected.
            this.selectedVoice = voice;
            voiceInstallationPage.EnableDownloadButton(voice != null);
        }
    }
}
