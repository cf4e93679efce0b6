/*
 * Drives the download page for voices that are not yet installed. After the page loads, it fills
 * the list after a short delay. A click on a voice starts installation through the voice service,
 * and the service's progress and installation events are subscribed only while that install runs.
 * The voice being installed is tracked in activeVoiceId, with UNSET_VOICE_ID meaning none; the id
 * is written to page state on leaving and read back on return, so that a download interrupted by
 * tombstoning restarts. When installation finishes, the voice becomes the navigation voice unless
 * it conflicts with the ImpUS unit system, and the page then goes to guidance or back. No
 * connection, an offline setting, install errors and a full disk each open a dialog that retries,
 * cancels, or forces the connection online until the page is left.
 */
using Microsoft.Phone.Controls;
using Drive.FrameworkExtensions;
using Drive.Common.Assets.i18n;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Drive.Utils.Analytics.Events;
using Nokia.CALTATO;
using UnitSystem = Drive.Entities.UnitSystem;
using System;
using System.Collections;
using Drive.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using Drive.Entities;
using System.Collections.Generic;
using System.Device.Location;
using Drive.Utils.Analytics;
using System.Net.NetworkInformation;

namespace Drive.Presenters.Pages {
    public class VoiceDownloadPagePresenter : ApplicationPagePresenter {
        /// <summary>
        /// Sentinel for "no voice installing"; activeVoiceId is reset to it after every finish,
        /// cancel or paused selection.
        /// </summary>
        private const int UNSET_VOICE_ID = -1;

        /// <summary>
        /// Page-state keys under which OnNavigatedFrom stores the active voice id and its download
        /// progress for OnNavigatedTo to read back.
        /// </summary>
        private const string ACTIVE_VOICE_KEY = "VoiceDownloadPage.activeVoiceId";
        private const string ACTIVE_VOICE_PROGRESS_KEY = "VoiceDownloadPage.activeVoiceProgress";
        private const string SAVED_ONLINE_STATE_KEY = "VoiceDownloadPage.savedOnlineState";

        /// <summary>
        /// Delay for setup when navigating to the page
        /// </summary>
        private const int STARTUP_DELAY = 400;

        private IVoiceDownloadPage voiceDownloadPage;
        /// <summary>
        /// Id of the voice being installed, or UNSET_VOICE_ID. It also decides whether back asks
        /// for cancellation and whether a list click cancels or starts an install.
        /// </summary>
        private int activeVoiceId;
        /// <summary>
        /// Set to true in OnPageLoaded when the query string carries pushGuidance; NavigateAway
        /// then opens the navigation page instead of popping back.
        /// </summary>
        private bool pushGuidance = false;

        /// <summary>
        /// Progress restored from page state after tombstoning, used once by OnPageLoaded.
        /// </summary>
        private int restoredVoiceProgress = 0;

        private IVoiceService voiceService;
        private IAppSettingsService appSettings;
        private IAnalyticsService analytics;
        private IGuidanceSettingsService guidanceSettings;
        private INetworkInfoService networkInfo;

        /// <summary>
        /// Simply saves a flag to see if the connection was forced. Will revert the user setting if true
        /// </summary>
        private bool forcedOnline = false;

        /// <see cref="Drive.Presenters.Pages.PagePresenter.Setup"/>
        public override void Setup(IPage page) {
            // The cast throws if the page does not implement IVoiceDownloadPage; all services are
            // fetched once and kept for the page's lifetime.
            voiceDownloadPage = (IVoiceDownloadPage) page;

            voiceService = ApplicationContext.Services.Voice;
            appSettings = ApplicationContext.Services.AppSettings;
            analytics = ApplicationContext.Services.Analytics;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            networkInfo = ApplicationContext.Services.NetworkInfo;

            // OnNavigatedTo replaces this from page state or the voiceIdToUpdate query parameter.
            activeVoiceId = UNSET_VOICE_ID;

            // Page events
            voiceDownloadPage.NavigatedTo += OnNavigatedTo;
            voiceDownloadPage.NavigatedFrom += OnNavigatedFrom;
            voiceDownloadPage.BackKeyPress += OnBackKeyPressed;
            voiceDownloadPage.OrientationChanged += OnOrientationChanged;
            // Loaded runs the delayed list population and any restart of a saved or requested
            // download.
            voiceDownloadPage.Loaded += OnPageLoaded;
        }

        // Private Methods

        /// <summary>
        /// Go to navigationpage or previous page
        /// </summary>
        private void NavigateAway() {
            if (pushGuidance) {
                IDictionary<string, string> queryParams = this.Page.NavigationContext.QueryString;
                // Whether the query string holds a valid target destination is passed on to
                // GotoNavigationPage.
                bool routeOnMap = InternalUriHelper.HasValidTargetDestination(queryParams);

                // Drive mode is switched to guidance before the navigation page is opened.
                ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Guidance;

                NavigationHelper.GotoNavigationPage(routeOnMap);
            } else {
                NavigationHelper.PopBack();
            }
        }

        /// <summary>
        /// Installs voices using Nokia SDK, listens for installation and propertychanged event
        /// Selected voice is demanded from the service and the installation is issued
        /// </summary>
        /// <param name="voiceId">Id of the voice to install</param>
        /// <param name="forceOnline">Go online for the download even if the user setting is offline</param>
        private void InstallVoice(int voiceId, bool forceOnline = false) {
            // Forcing online first lets CheckConnectionAndShowDialog accept an offline user
            // setting, because it also honours forcedOnline.
            if (forceOnline) {
                ForceOnline();
            }

            // On failure, activeVoiceId and the subscriptions stay as they were, and the matching
            // dialog opens later through Deferred.Execute.
            if (!CheckConnectionAndShowDialog(voiceId)) {
                // Stop downloading ...
                return;
            }

            // The id is set before the install call so that progress and installation events from
            // the service are attributed to this voice.
            activeVoiceId = voiceId;

            // Handlers are added for this install and removed again in
            // ProcessInstallationFinished, ProcessError and CancelVoiceInstallation.
            voiceService.InstallationEventChanged += OnInstallationEventChanged;
            voiceService.PropertyChanged += OnPropertyChanged;

            voiceService.InstallVoice(voiceId);
            voiceDownloadPage.InstallationStarted(voiceId);
        }

        private void ForceOnline() {
            // The flag is set before the connection changes; CheckConnectionAndShowDialog and
            // OnNavigatedFrom both read it.
            forcedOnline = true;
            
            ApplicationService.NmaaRuntime.Connection.put_Online(true);
        }

        private void RevertForceOnline() {
            // Puts the connection back to the user's own online setting and clears the flag, so a
            // later check no longer treats the page as forced online.
            ApplicationService.NmaaRuntime.Connection.put_Online(appSettings.Online);
            forcedOnline = false;
        }

        /// <summary>
        /// Process installation finished event
        /// Check wheter the voice conflicts with ImpUs unit system
        /// </summary>
        private void ProcessInstallationFinished() {
            // Ensure that we do not listen for pharses to be generated
            voiceService.InstallationEventChanged -= OnInstallationEventChanged;
            voiceService.PropertyChanged -= OnPropertyChanged;

            // The voice is looked up again by id. If the service does not return it, the install
            // is cancelled, which also deletes its files and resets the item.
            Nokia.CALTATO.IVoice voice = voiceService.GetVoiceById(activeVoiceId);

            if (voice == null) {
                CancelVoiceInstallation(activeVoiceId);
                return;
            }

            analytics.LogEvent("downloaded_New_voice", 0, "package name", AnalyticsHelper.ToReadableString(voice));

            // Without a conflict, the voice is selected and the page is left. Otherwise the user
            // decides in a dialog whose callback keeps the id passed to it.
            if (!IsImpUsConflict(voice)) {
                SelectAndGoBack(voice);
            } else {
                ShowImpUsErrorDialog(activeVoiceId, voice.Description);
            }

            // Cleared after either branch, so back and orientation handling stop treating the
            // voice as in progress even while the conflict dialog is still open.
            activeVoiceId = UNSET_VOICE_ID;
        }

        /// <summary>
        /// Setting the UI to reflect the new state
        /// Installing ... 
        /// </summary>
        private void SetInstallingSubtitle() {
            // From this point only installation events are handled; the item's progress is no
            // longer updated.
            voiceService.PropertyChanged -= OnPropertyChanged;

            string subtitle = StringResources.wp7_drive_installing_voice_not;
            voiceDownloadPage.UpdateItemSubtitle(activeVoiceId, subtitle);
        }

        /// <summary>
        /// Process errors. Might be a out of memory error 
        /// so the user needs to be warned about it.
        /// </summary>
        private void ProcessError() {
            voiceService.InstallationEventChanged -= OnInstallationEventChanged;
            voiceService.PropertyChanged -= OnPropertyChanged;

            // The choice rests on a free-space comparison, not on the reported error code, so any
            // error with too little space shows the memory dialog.
            if (IsOutOfMemoryError()) {
                ShowMemoryFullErrorDialog(activeVoiceId);
            } else {
                ShowInstalationErrorDialog(activeVoiceId);
            }
        }

        /// <summary>
        /// Checks the special case if the user tries to select a voice 
        /// without ImpUS support but is currently using the imperial US 
        /// unit system.
        /// </summary>
        /// <param name="selectedVoice">Currently selected navigation voice</param>
        /// <returns>IsImpUsConflict</returns>
        private bool IsImpUsConflict(Nokia.CALTATO.IVoice selectedVoice) {
            bool impUsNotSupported = false;

            UnitSystem unitSystem = appSettings.Unit;
            // Only the ImperialUS unit system can conflict; in that case the result is true when
            // VoiceHelper reports no ImpUS support for the voice.
            if (unitSystem != UnitSystem.ImperialUS) {
                impUsNotSupported = false;
            } else {
                impUsNotSupported = !VoiceHelper.SupportsImpUS(selectedVoice);
            }

            return impUsNotSupported;
        }

        private bool IsOutOfMemoryError() {
            bool isOutOfMemory = false;
            // The voice is looked up again by activeVoiceId, so this must run before the id is
            // reset.
            Nokia.CALTATO.IVoice voice = voiceService.GetVoiceById(activeVoiceId);

            // Sizes in MB are summed and converted to bytes. Example: a 10 MB download plus a 15
            // MB install gives 25 × 1024 × 1024 = 26,214,400 bytes, compared against the device's
            // free space.
            float totalVoiceSizeB = (voice.DownloadSizeMB + voice.InstallSizeMB) * 1024.0f * 1024.0f;
            long availableMemory = Device.GetAvailableFreeSpace();

            isOutOfMemory = availableMemory < totalVoiceSizeB;
            return isOutOfMemory;
        }

        /// <summary>
        /// User has selected the voice. Go back to previous page
        /// </summary>
        /// <param name="voice">Selected voice</param>
        /// <param name="changeToImpUs">In case the voice doesn't support the currently used unit system force impUs</param>
        private void SelectAndGoBack(Nokia.CALTATO.IVoice voice, bool changeToImpUs = false) {
            // Voice is selected if download is not paused.
            guidanceSettings.NavigationVoice = voice.ID;
            // The setting is read back after the write; if it did not take the new id, the page
            // stays and the list is rebuilt so the item shows its current state.
            bool voiceSelected = guidanceSettings.NavigationVoice == voice.ID;

            if (voiceSelected) {
                if (changeToImpUs) {
                    appSettings.Unit = UnitSystem.ImperialUK;
                }

                NavigateAway();
            } else {
                // Voice is paused, do not let the user navigate away
                activeVoiceId = UNSET_VOICE_ID;
                PopulateList();
            }
        }

        /// <summary>
        /// Build a list and add it to the view
        /// </summary>
        private void PopulateList() {
            // The page list is cleared and rebuilt from the service's current not-installed
            // voices, and each new item gets the click handler; items from an earlier build are
            // discarded.
            IEnumerable<Nokia.CALTATO.IVoice> notInstalledVoices = voiceService.NotInstalledVoices;

            voiceDownloadPage.ClearVoiceList();

            foreach (var notInstalledVoice in notInstalledVoices) {
                NotInstalledVoiceItem item = VoiceHelper.CreateVoiceItem(notInstalledVoice);
                item.Click += OnVoiceClicked;
                voiceDownloadPage.AddVoiceItem(item);
            }
        }

        private bool IsActiveVoiceSet() {
            return activeVoiceId != UNSET_VOICE_ID;
        }

        /// <summary>
        /// Gets the voice instance from the NMAA.Model VoiceService
        /// </summary>
        /// <param name="voiceId">Voice Id</param>
        /// <param name="changeToImpUs">In case the voice doesn't support the currently used unit system force impUs</param>
        private void SelectAndGoBack(int voiceId, bool changeToImpUs = false) {
            // Overload for dialog callbacks that only hold the id; the voice is fetched from the
            // service at call time.
            SelectAndGoBack(voiceService.GetVoiceById(voiceId), changeToImpUs);
        }

        /// <summary>
        /// A positive progress, restored after tombstoning, resumes the download; zero or less
        /// starts fresh. Both paths end in StartDownloadAt and differ only in the progress first
        /// shown, e.g. 42 puts 42 on the item before InstallVoice runs.
        /// </summary>
        private void StartDownloadOnStartup(int voiceId, int voiceProgress = 0) {
            if (voiceProgress > 0 ) {
                ResumeVoice(voiceId, voiceProgress);
            } else {
                UpdateVoice(voiceId);
            }
        }

        private void ResumeVoice(int voiceId, int progress) {
            StartDownloadAt(voiceId, progress);
        }

        private void UpdateVoice(int voiceId) {
            StartDownloadAt(voiceId);
        }

        private void StartDownloadAt(int voiceId, int progress = 0) {
            // Only the displayed progress depends on progress; InstallVoice is called with the id
            // alone.
            voiceDownloadPage.UpdateItemProgress(voiceId, progress);
            InstallVoice(voiceId);
        }

        private bool CheckConnectionAndShowDialog(int voiceId) {
            bool ok;

            bool isPhoneConnectionAvailable = networkInfo.IsConnectionAvaliable();
            // A forced connection counts as online even when the user setting is offline.
            bool isApplicationSettingsOnline = appSettings.Online || this.forcedOnline;

            // Both the phone connection and the online state must hold. Example: connection up,
            // setting offline and not forced gives false and the go-online dialog.
            ok = isPhoneConnectionAvailable && isApplicationSettingsOnline;

            if (!ok) {
                // Dialogs open after the current call returns; when both checks fail, only the
                // no-connection dialog is shown.
                Deferred.Execute(() => {
                    if (!isPhoneConnectionAvailable) {
                        ShowNoConnectionDialog();
                    } else if (!isApplicationSettingsOnline) {
                        ShowGoOnlineDialog(voiceId);
                    }
                });
            }

            return ok;
        }

        private void CancelVoiceInstallation(int voiceId) {
            voiceService.InstallationEventChanged -= OnInstallationEventChanged;
            voiceService.PropertyChanged -= OnPropertyChanged;
            // Pending async requests are cancelled before the partial voice is deleted, the id
            // cleared and the page told the install was cancelled.
            voiceService.CancelAllAsyncVoiceRequests();

            voiceService.DeleteVoice(voiceId);
            activeVoiceId = UNSET_VOICE_ID;
            voiceDownloadPage.InstallationCancelled(voiceId);
        }

        private void ShowNoConnectionDialog() {
            var dialog = new Dialog() {
                FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                Message = StringResources.wp7_drive_voice_download_network_lost_err
            };

            voiceDownloadPage.ShowDialog(dialog);
        }

        /// <summary>
        /// Show error dialog which informs the UI that the conflict arised.
        /// </summary>
        /// <param name="voiceId">Id of voice for which the conflict was detected</param>
        /// <param name="voiceDescription">Description of the voice from NMAA properties</param>
        private void ShowImpUsErrorDialog(int voiceId, string voiceDescription) {
            var dialog = new Dialog() {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = String.Format(StringResources.wp7_drive_voice_activation_err, voiceDescription),
                CloseCallback = (closeReason) => {
                    if (closeReason == CloseReason.FirstButton) {
                        SelectAndGoBack(voiceId, true);
                    } else if (closeReason == CloseReason.SecondButton) {
                        NavigateAway();
                    } else {
                        NotInstalledVoiceItem item = voiceDownloadPage.GetVoiceItemById(voiceId);
                        voiceDownloadPage.RemoveVoiceItem(item);
                        voiceDownloadPage.ResetUI();
                    }
                }
            };
            voiceDownloadPage.ShowDialog(dialog);
        }

        private void ShowInstalationErrorDialog(int voiceId) {
            var dialog = new Dialog() {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = StringResources.wp7_drive_voice_installation_err,
                CloseCallback = (closeReason) => {
                    if (closeReason == CloseReason.FirstButton) {
                        // Yes repeats the whole install with the same id, including the connection
                        // check and fresh subscriptions; No cancels and deletes.
                        InstallVoice(voiceId);
                    } else if (closeReason == CloseReason.SecondButton) {
                        CancelVoiceInstallation(voiceId);
                    }
                }
            };
            voiceDownloadPage.ShowDialog(dialog);
        }

        private void ShowMemoryFullErrorDialog(int voiceId) {
            var dialog = new Dialog() {
                FirstButtonText = StringResources.wp7_drive_ok_btn,
                Message = StringResources.wp7_drive_voice_download_mem_full_err,
                CloseCallback = (closeReason) => {
                    // Every close reason cancels and deletes the partial voice.
                    CancelVoiceInstallation(voiceId);
                }
            };
            voiceDownloadPage.ShowDialog(dialog);
        }

        private void ShowCancelation(int voiceId, bool popback = false) {
            var dialog = new Dialog() {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = StringResources.wp7_maploader_cancel_confirmation_txt,
                CloseCallback = (closeReason) => {
                    // Only Yes cancels. With popback the page is then left, which the back handler
                    // needs because it cancelled the original back press.
                    if (closeReason == CloseReason.FirstButton) {
                        CancelVoiceInstallation(voiceId);
                        if (popback) {
                            NavigationHelper.PopBack();
                        }
                    }
                }
            };
            voiceDownloadPage.ShowDialog(dialog);
        }

        private void ShowGoOnlineDialog(int voiceId) {
            Action goOnline = () => {
                // The temporary online permission is logged only when the user setting is actually
                // offline.
                if (!appSettings.Online) {
                    analytics.LogEvent("Offline_mode_Temporary_Online_Allowed", 0, "param", "voicedownload");
                }
                // Retries with forceOnline so that the connection check passes despite the offline
                // setting.
                InstallVoice(voiceId, true);
            };

            voiceDownloadPage.ShowGoOnlineDialog(
                StringResources.wp7_drive_download_voice_go_online_dlg,
                goOnline
            );
        }

        // Event handlers

        private void OnNavigatedTo(object sender, NavigationEventArgs e) {
            // An empty list marks the first load; the loading screen is shown only when the list
            // already holds items.
            bool firstLoad = this.voiceDownloadPage.IsNotInstalledVoicesListEmpty();

            string voiceIdToUpdateString;
            int voiceIdToUpdateId = 0;
            if (voiceDownloadPage.PageNavigationContext.QueryString.TryGetValue("voiceIdToUpdate", out voiceIdToUpdateString)) {
                voiceIdToUpdateId = Int32.Parse(voiceIdToUpdateString); // guaranteed to be an integer
            }

            if (!firstLoad) {
                voiceDownloadPage.ShowLoadingScreen();
            }

            // Restore last state
            IDictionary<string, object> lastState = voiceDownloadPage.PageState;
            // A missing key gives UNSET_VOICE_ID, meaning no install was running when the page was
            // left.
            activeVoiceId = FwUtils.LoadValueFrom<int>(lastState, ACTIVE_VOICE_KEY, UNSET_VOICE_ID);

            if ((sender as IPage).ComingBackFromTombstoning) {
                if (IsActiveVoiceSet()) {
                    int activeVoiceProgress = FwUtils.LoadValueFrom<int>(lastState, ACTIVE_VOICE_PROGRESS_KEY);
                    if (firstLoad) {
                        // The saved progress is kept only on first load, and OnPageLoaded passes
                        // it on to StartDownloadOnStartup.
                        restoredVoiceProgress = activeVoiceProgress;
                    }
                    // After tombstoning with an active voice, the download is restarted from
                    // OnPageLoaded and the rest of the restore is skipped, including voiceIdToUpdate.
                    return;
                } else {
                    // Without an active voice, only the scroll position is restored.
                    voiceDownloadPage.PageScrollableContainer.LoadStateFrom(lastState);
                }
            } else if (IsActiveVoiceSet()) {
                // When the page returns without tombstoning, the service still holds the install.
                // The item shows live progress, an installing engine gets the installing subtitle,
                // and an idle engine means the install stopped while away, so it is cancelled.
                voiceDownloadPage.UpdateItemProgress(activeVoiceId, voiceService.DownloadProgress);
                if (voiceService.State == Nokia.CALTATO.VoiceList_EngineState.VL_EN_INSTALLING) {
                    SetInstallingSubtitle();
                }

                if (voiceService.State == Nokia.CALTATO.VoiceList_EngineState.VL_EN_IDLE) {
                    CancelVoiceInstallation(activeVoiceId);
                }
            }

            // A positive voiceIdToUpdate overrides the restored id; OnPageLoaded then starts
            // downloading that voice.
            if ( voiceIdToUpdateId > 0 ) {
                activeVoiceId = voiceIdToUpdateId;
            }
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e) {
            IDictionary<string, object> pageState = voiceDownloadPage.PageState;

            // Only a running install is saved; otherwise stale keys are removed so that a later
            // restore sees no active voice.
            if (IsActiveVoiceSet()) {
                pageState[ACTIVE_VOICE_KEY] = activeVoiceId;
                pageState[ACTIVE_VOICE_PROGRESS_KEY] = voiceService.DownloadProgress;
            } else {
                pageState.Remove(ACTIVE_VOICE_KEY);
                pageState.Remove(ACTIVE_VOICE_PROGRESS_KEY);
            }

            // The scroll position is saved in every case and restored in OnNavigatedTo only after
            // tombstoning without an active voice.
            voiceDownloadPage.PageScrollableContainer.SaveStateTo(pageState);

            // A forced connection lasts only while this page is shown.
            if (this.forcedOnline) {
                this.RevertForceOnline();
            }

            // Only navigation to a new page hides the scroll container, and the change waits until
            // the current handler has returned.
            if (e.NavigationMode == NavigationMode.New) {
                Deferred.Execute(() => {
                    voiceDownloadPage.PageScrollableContainer.Visibility = Visibility.Collapsed;
                });
            }
        }

        private void OnBackKeyPressed(object sender, CancelEventArgs e) {
            // With an install running, back is cancelled; the confirmation dialog pops back itself
            // if the user confirms.
            if (IsActiveVoiceSet()) {
                ShowCancelation(activeVoiceId, true);
                e.Cancel = true;
            }
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e) {
            voiceDownloadPage.PageScrollableContainer.Orientation = e.Orientation;
            if (IsActiveVoiceSet()) {
                // Keeps the installing item in view after the layout changes orientation.
                voiceDownloadPage.ScrollToVoiceItem(activeVoiceId);
            }
        }

        private void OnPageLoaded(object sender, EventArgs e) {
            string val;
            voiceDownloadPage.PageNavigationContext.QueryString.TryGetValue("pushGuidance", out val);
            // Any value, even an empty one, counts as present; this is the only place the field is
            // set, and it is never cleared.
            bool pushGuidance = val != null;

            if (pushGuidance) {
                this.pushGuidance = true;
                voiceDownloadPage.PageState["PushGuidanceWhenFinished"] = pushGuidance;
            }

            // List population and resuming are delayed by STARTUP_DELAY ms after Loaded. Here
            // StartDownloadOnStartup is called with any progress restored after tombstoning.
            Deferred.Execute(() => {
                // The list is built only here, after STARTUP_DELAY; the id restored or requested
                // in OnNavigatedTo must already be set when this runs.
                PopulateList();
                voiceDownloadPage.UpdateScrolButtons();
                // Show the correct UI for the active voice if the user returns from 
                // tombstoning state (or if we're forcing a voice update).
                if (IsActiveVoiceSet()) {
                    StartDownloadOnStartup(activeVoiceId, restoredVoiceProgress);
                    restoredVoiceProgress = 0;
                    voiceDownloadPage.ScrollToVoiceItem(activeVoiceId);
                }

                // Hidden in every case, pairing with ShowLoadingScreen in OnNavigatedTo.
                voiceDownloadPage.HideLoadingScreen();
            }, STARTUP_DELAY);
        }

        private void OnVoiceClicked(object sender, RoutedEventArgs e) {
            int voiceId = (sender as NotInstalledVoiceItem).Id;

            // Clicking the voice already installing asks to cancel it; clicking another voice
            // starts installing that one.
            if (activeVoiceId == voiceId) {
                ShowCancelation(voiceId);
            } else {
                InstallVoice(voiceId);
            }
        }

        private void OnPropertyChanged(string propName) {
            // Only DownloadProgress changes are shown, and always against the current
            // activeVoiceId.
            if (propName == "DownloadProgress") {
                int progress = voiceService.DownloadProgress;
                voiceDownloadPage.UpdateItemProgress(activeVoiceId, progress);
            }
        }

        private void OnInstallationEventChanged(object sender, IInstallationEventArgs e) {
            // Any error ends the handling of this event before its kind is checked.
            if (e.Error != Nokia.CALTATO.VoiceList_Error.VL_NO_ERROR) {
                ProcessError();
                return;
            }

            // Phrase installation and finish arrive as separate events; all other events are
            // ignored.
            if (e.Event == Nokia.CALTATO.VoiceList_InstallationEvent.VL_INSTALLATION_EVENT_PHRASESINSTALLING) {
                SetInstallingSubtitle();
            }

            if (e.Event == Nokia.CALTATO.VoiceList_InstallationEvent.VL_INSTALLATION_EVENT_FINISHED) {
                ProcessInstallationFinished();
            }
        }
    }
}
