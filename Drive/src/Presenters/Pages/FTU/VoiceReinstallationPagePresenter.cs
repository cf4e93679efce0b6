/*
 * Drives a page that deletes every installed voice and then installs the same voices again, one at
 * a time. Setup takes a snapshot of the installed voice IDs as a queue and records its size. A Yes
 * click deletes the voices on the first attempt only, then starts installing. Each Finished event
 * from the voice service removes the head of the queue and requests the next voice, while an error
 * event retries the same head. Connection and online checks gate the start and may force the
 * runtime connection online; that is undone when the update is marked completed. The queue, the
 * total, the forced-online flag and the started flag are saved to page state and reloaded after
 * tombstoning.
 */
namespace Drive.Presenters.Pages.FTU
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Navigation;
    using Common.Assets.i18n;
    using FrameworkExtensions;
    using Nokia.CALTATO;
    using Drive.Pages.Interfaces.FTU;
    using Services;
    using Services.Interfaces;
    using Utils;

    #endregion

    public class VoiceReinstallationPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Ordered queue of voice IDs still to install; the head is the voice being installed now.
        /// </summary>
        private List<int> reinstallVoiceIds;

        private IVoiceReinstallationPage voiceReinstallationPage;
        private IVoiceService voiceService;
        private IGuidanceSettingsService guidanceSettings;
        
        /// <summary>
        /// True only while this presenter has switched the runtime connection online itself, so
        /// MarkUpdateAsCompleted knows to restore the user's setting.
        /// </summary>
        private bool forcedOnline;

        /// <summary>
        /// Set on the first installation attempt, so a later Yes click (after a connection or
        /// go-online dialog) skips deleting voices again.
        /// </summary>
        private bool installationStarted = false;
        private IAppSettingsService appSettings;

        /// <summary>
        /// Total taken in Setup and used as the denominator of the progress text; it stays fixed
        /// while the queue shrinks.
        /// </summary>
        private int voicesToBeInstalledCount = 0;

        /// <summary>
        /// The getter never returns null: with no backing list it hands out a fresh empty list
        /// whose changes are not kept. The setter ignores null, so a missing tombstone value does
        /// not wipe the queue.
        /// </summary>
        private List<int> ReinstallVoiceIds
        {
            get { return reinstallVoiceIds ?? new List<int>(); }
            set 
            { 
                if (value != null) 
                {
                    reinstallVoiceIds = value;
                }
            }
        }
        
        private string OverallProcessText
        {
            // The position counts from 1: with 3 voices in total and 2 still queued, the text is
            // ": 2/3".
            get { return string.Format(": {0}/{1}", voicesToBeInstalledCount - ReinstallVoiceIds.Count + 1, voicesToBeInstalledCount); }
        }

        /// <summary>
        /// Takes the snapshot of installed voice IDs before anything is deleted; that snapshot is
        /// the list that gets reinstalled.
        /// </summary>
        public override void Setup(IPage page)
        {
            voiceReinstallationPage = (IVoiceReinstallationPage)page;

            voiceReinstallationPage.NavigatedTo += OnNavigatedTo;
            voiceReinstallationPage.NavigatedFrom += OnNavigatedFrom;
            voiceReinstallationPage.YesButtonClick += OnYesButtonClicked;
            voiceReinstallationPage.NoButtonClick += OnNoButtonClicked;
            voiceReinstallationPage.BackKeyPress += OnBackKeyPress;
            voiceReinstallationPage.RemovedFromJournal += OnRemovedFromJournal;

            appSettings = ApplicationContext.Services.AppSettings;
            voiceService = ApplicationContext.Services.Voice;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            
            voiceService.InstallationEventChanged += OnInstallationEventChanged;
            voiceService.PropertyChanged += OnPropertyChanged;

            // Stays true until MarkUpdateAsCompleted clears it.
            guidanceSettings.WorkaroundVoiceUpdateInProgress = true;

            ReinstallVoiceIds = voiceService.InstalledVoices.Select(x => x.ID).ToList();
            voicesToBeInstalledCount = ReinstallVoiceIds.Count;
        }

        /// <summary>
        /// Detaches from the voice service so its events no longer reach this presenter once the
        /// page leaves the back stack.
        /// </summary>
        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            voiceService.InstallationEventChanged -= OnInstallationEventChanged;
            voiceService.PropertyChanged -= OnPropertyChanged;
        }
        
        private void OnYesButtonClicked(object sender, EventArgs e)
        {
            // Voices are deleted only once; retries go straight to installation.
            if (!installationStarted)
            {
                DeleteVoices();
            }
            StartVoiceInstallation();
        }

        private void OnNoButtonClicked(object sender, EventArgs e)
        {
            // A running installation needs confirmation before it is cancelled; otherwise
            // cancelling cleans up and moves forward at once.
            if (voiceReinstallationPage.InstallState)
            {
                ShowCancelationDialog();
            }
            else
            {
                CancelVoiceInstallation(true);
            }
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // After tombstoning, the fields are rebuilt from the values saved in OnNavigatedFrom,
            // and the runtime connection is forced online again if it had been forced before.
            if (voiceReinstallationPage.ComingBackFromTombstoning)
            {
                var pageState = voiceReinstallationPage.PageState;
                ReinstallVoiceIds = pageState.LoadValueFrom<List<int>>("ReinstallVoiceIds");
                voicesToBeInstalledCount = pageState.LoadValueFrom<int>("voicesToBeInstalledCount");
                forcedOnline = pageState.LoadValueFrom<bool>("forcedOnline");
                installationStarted = pageState.LoadValueFrom<bool>("installState");

                if (forcedOnline)
                {
                    ForceOnline();
                }
            }

            // If an installation was running, it is restarted, which requests the queue head
            // again, and the subtitle is refreshed from the service's current state.
            if (voiceReinstallationPage.InstallState)
            {
                StartVoiceInstallation();

                if (voiceService.State == VoiceList_EngineState.Installing)
                {
                    SetInstallingSubtitle();
                }
                else if (voiceService.State == VoiceList_EngineState.Process)
                {
                    UpdateDownloadProgress();
                }
            }
        }

        /// <summary>
        /// These keys must match the ones read in OnNavigatedTo.
        /// </summary>
        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            var pageState = voiceReinstallationPage.PageState;
            pageState.SaveValueTo("ReinstallVoiceIds", ReinstallVoiceIds);
            pageState.SaveValueTo("voicesToBeInstalledCount", voicesToBeInstalledCount);
            pageState.SaveValueTo("forcedOnline", forcedOnline);
            pageState.SaveValueTo("installState", installationStarted);
        }

        private void OnBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // During installation, back is cancelled and confirmation is asked for; otherwise back
            // cancels without moving forward.
            if (voiceReinstallationPage.InstallState)
            {
                e.Cancel = true;
                ShowCancelationDialog();
            }
            else
            {
                CancelVoiceInstallation();
            }
        }

        private void OnInstallationEventChanged(object sender, IInstallationEventArgs e)
        {
            // Any non-zero error ends handling here; ProcessError retries the same voice because
            // the queue head is not removed.
            if (e.Error != 0)
            {
                ProcessError();
                return;
            }

            if (e.Event == VoiceList_InstallationEvent.Installing)
            {
                SetInstallingSubtitle();
            }

            if (e.Event == VoiceList_InstallationEvent.Finished)
            {
                ProcessInstallationFinished();
            }
        }

        private void OnPropertyChanged(string propName)
        {
            if (propName == "DownloadProgress")
            {
                UpdateDownloadProgress();
            }
        }

        /// <summary>
        /// Order matters: the finished voice must leave the queue before ReinstallOneVoice, or the
        /// same voice would be requested again.
        /// </summary>
        private void ProcessInstallationFinished()
        {
            RemoveInstalledVoice();
            ReinstallOneVoice();
        }

        private void SetInstallingSubtitle()
        {
            var subheaderText = StringResources.wp7_drive_installing_voice_not;
            // The install phase shows a full bar (100) with the installing text.
            voiceReinstallationPage.UpdateDownloadProgress(100, subheaderText, OverallProcessText);
        }

        private void UpdateDownloadProgress()
        {
            var persentage = voiceService.DownloadProgress;
            var persentageText = string.Format(StringResources.wp7_drive_downloading_persentage_voice_not, persentage);
            voiceReinstallationPage.UpdateDownloadProgress(persentage, persentageText, OverallProcessText);
        }

        /// <summary>
        /// Marks the attempt as started, then checks for a connection and for online mode. With no
        /// connection a dialog resets InstallState; when offline, OK in the go-online dialog forces
        /// online and installs the queue head.
        /// </summary>
        private void StartVoiceInstallation()
        {
            installationStarted = true;
            voiceReinstallationPage.InstallState = true;

            if (!ApplicationContext.Services.NetworkInfo.IsConnectionAvaliable())
            {
                ShowNoConnectionDialog();
                return;
            }

            if (!appSettings.Online)
            {
                Action action = () =>
                    {
                        ForceOnline();
                        voiceReinstallationPage.InstallState = true;
                        ReinstallOneVoice();
                    };
                ShowGoOnlineDialog(action);
                return;
            }
            
            ReinstallOneVoice();
        }

        /// <summary>
        /// Cancels pending voice requests, deletes whatever voices are installed (including any
        /// already reinstalled) and ends the update; navigateForward makes the page report
        /// completion.
        /// </summary>
        public void CancelVoiceInstallation(bool navigateForward = false)
        {
            voiceService.CancelAllAsyncVoiceRequests();
            DeleteVoices();
            MarkUpdateAsCompleted(navigateForward);
        }

        private void ProcessError()
        {
            // On error the bar is reset to 0 before the same voice is requested again.
            var subheaderText = string.Format(StringResources.wp7_drive_downloading_persentage_voice_not, 0d);
            voiceReinstallationPage.UpdateDownloadProgress(0, subheaderText, OverallProcessText);
            ReinstallOneVoice();
        }
        
        private void MarkUpdateAsCompleted(bool navigateForward = false)
        {
            // If the selected navigation voice is no longer installed, the selection falls back to
            // NONE_ID.
            if (!voiceService.InstalledVoices.Any(x => x.ID == guidanceSettings.NavigationVoice))
            {
                guidanceSettings.NavigationVoice = VoiceHelper.NONE_ID;
            }

            if (forcedOnline)
            {
                RevertForceOnline();
            }

            // Mark voice workaround as completed on device
            guidanceSettings.NeedsWorkaroundVoiceUpdate = false;
            guidanceSettings.WorkaroundVoiceUpdateInProgress = false;
            if (navigateForward)
            {
                voiceReinstallationPage.UpdateCompleted();
            }
        }

        private void DeleteVoices()
        {
            var installedVoices = voiceService.InstalledVoices.Select(x => x.ID);
            foreach (var voiceId in installedVoices)
            {
                voiceService.DeleteVoice(voiceId);
            }
        }

        /// <summary>
        /// An empty queue ends the update and moves forward; otherwise only the head is requested,
        /// and the next voice waits for its Finished event.
        /// </summary>
        private void ReinstallOneVoice()
        {
            // We install voices one by one, because async operation does not support downloading of muliple voices at once.
            // Starting second asynchronic installation in paraller with first (even without forcing online) causes problems
            if (!ReinstallVoiceIds.Any())
            {
                MarkUpdateAsCompleted(true);
                return;
            }
            voiceService.InstallVoice(ReinstallVoiceIds.First());
        }

        private void RemoveInstalledVoice()
        {
            ReinstallVoiceIds.RemoveAt(0);
        }

        private void ForceOnline()
        {
            ApplicationService.NmaaRuntime.Connection.Online = true;
            forcedOnline = true;
        }

        private void RevertForceOnline()
        {
            // Puts the runtime connection back to the user's stored online setting.
            ApplicationService.NmaaRuntime.Connection.Online = appSettings.Online;
            forcedOnline = false;
        }

        public void ShowNoConnectionDialog()
        {
            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                Message = StringResources.wp7_drive_search_no_connection_err,
                CloseCallback = (closeReason) =>
                {
                    // Closing resets InstallState so Yes can retry; installationStarted stays
                    // true, so voices are not deleted twice.
                    voiceReinstallationPage.InstallState = false;
                }
            };
            voiceReinstallationPage.ShowDialog(dialog);
        }

        private void ShowGoOnlineDialog(Action okAction)
        {
            var dialog = new Dialog
                {
                    Message = StringResources.wp_drive_voice_updare_offline,
                    FirstButtonText = StringResources.wp_drive_button_1,
                    CloseCallback = (closeReason) =>
                    {
                        // Only the first button runs the action; any other close leaves the
                        // installation waiting.
                        if (closeReason == CloseReason.FirstButton)
                        {
                            okAction.Invoke();
                        }
                    }
                };

            voiceReinstallationPage.ShowDialog(dialog);
        }
        
        private void ShowCancelationDialog()
        {
            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = StringResources.wp7_maploader_cancel_confirmation_txt,
                CloseCallback = (closeReason) =>
                {
                    // Yes cancels and moves forward; No leaves the installation running.
                    if (closeReason == CloseReason.FirstButton)
                    {
                        CancelVoiceInstallation(true);
                    }
                }
            };

            voiceReinstallationPage.ShowDialog(dialog);
        }
    }
}
