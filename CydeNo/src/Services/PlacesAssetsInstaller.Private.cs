/*
 * Runs the places-asset update flow as a chain of one-shot handlers on the update manager's
 * StatusChanged event: check, then download, then install. Each handler unsubscribes itself before
 * acting, so each status change is handled once and the next stage subscribes its own handler.
 * Stages share downloadRetryCounter, which is reset when a stage succeeds, while
 * installRetryCounter limits full retry cycles. Both counters are guarded by counterSyncRoot. Any
 * final outcome goes through RaiseCheckForUpdatesCompleted, which also stops listening for
 * connectivity changes.
 */
using CydeNo.Extensions;
using CydeNo.OneWorld;
using System;

namespace CydeNo.Services
{
    public partial class PlacesAssetsInstaller
    {
        private void Setup()
        {
            // Registers the bundled category archives that InstallFtu in InstallPackageAssetsAsync
            // will install.
            UpdateManager.AddFileToPreinstall("Services\\Assets\\Places\\offline-categories.zip", "Mon, 08 Oct 2012 16:04:05 GMT", false);

            UpdateManager.AddFileToPreinstall("Services\\Assets\\InDoor\\venuemaps-categories.zip", "Tue, 23 Oct 2012 16:14:20 GMT", false);
        }

        private void TryCheckForUpdates()
        {
            // Returns without raising any event, so a download already in progress or a lost
            // network leaves the session open until connectivity returns.
            if (!CanUseNetwork || UpdateManager.Status == ManagedUpdateStatus.DownLoadingUpdates) return;

            // With MaximumRetries at 3, counter values 0, 1 and 2 each allow an attempt; the
            // fourth call sees 3 and reports UpdateError.
            if (downloadRetryCounter < MaximumRetries)
            {
                lock (counterSyncRoot)
                    ++downloadRetryCounter;
                UpdateManager.StatusChanged += OnCheckForUpdatesStatusChanged;
                UpdateManager.CheckForUpdates();
            }
            else
                RaiseCheckForUpdatesCompleted(ManagedUpdateStatus.UpdateError);
        }

        private void TryDownloadUpdates()
        {
            if (!CanUseNetwork || UpdateManager.Status == ManagedUpdateStatus.DownLoadingUpdates) return;

            if (downloadRetryCounter < MaximumRetries)
            {
                lock (counterSyncRoot)
                    ++downloadRetryCounter;
                UpdateManager.StatusChanged += OnDownloadUpdatesStatusChanged;
                try
                {
                    // A failure thrown here ends this attempt and the next one is tried; the attempt
                    // still counts toward the retry limit.
                    UpdateManager.DownloadUpdates();
                }
                catch (Exception)
                {
                    // Drops the handler of the failed attempt so the retry's new subscription is
                    // the only one listening.
                    UpdateManager.StatusChanged -= OnDownloadUpdatesStatusChanged;
                    TryDownloadUpdates();
                }
            }
            else
                RaiseCheckForUpdatesCompleted(ManagedUpdateStatus.UpdateError);
        }

        /// <summary>
        /// Stored as LastPlacesAssetInstalled after a successful bundled install, which makes
        /// IsNewerAssetsPackageReady false until this value changes.
        /// </summary>
        const string CurrentVersion = "19 Jul 2012";

        private void RaiseCheckForUpdatesCompleted(ManagedUpdateStatus e)
        {
            // Undoes the subscription made in CheckForUpdates, so later connectivity changes
            // cannot restart a finished session.
            NetworkConnectivityService.Current.NetworkConnectivityChanged -= OnNetworkConnectivityChanged;
            var checkForUpdatesCompleted = CheckForUpdatesCompleted;
            if (checkForUpdatesCompleted != null)
            {
                checkForUpdatesCompleted(this, EventArgs.Empty);
            }
        }

        private void OnPackageAssetsInstallStatusChanged(object sender, ManagedStatusEventArgs args)
        {
            UpdateManager.StatusChanged -= OnPackageAssetsInstallStatusChanged;
            if (args.Status == ManagedUpdateStatus.Installed)
            {
                // Recorded only on Installed, so a failed bundled install is tried again on the
                // next InstallPackageAssetsAsync call.
                SettingsService.Current.ApplicationSettings.LastPlacesAssetInstalled = CurrentVersion;
                PlacesIconHelper.ClearIconCache();
            }
            RaisePackageAssetsInstallationCompleted(args.Status);
        }

        private void RaisePackageAssetsInstallationCompleted(ManagedUpdateStatus e)
        {
            var packageAssetsInstallationCompleted = PackageAssetsInstallationCompleted;
            if (packageAssetsInstallationCompleted != null)
            {
                packageAssetsInstallationCompleted(this, EventArgs.Empty);
            }
        }

        private void OnCheckForUpdatesStatusChanged(object sender, ManagedStatusEventArgs args)
        {
            UpdateManager.StatusChanged -= OnCheckForUpdatesStatusChanged;

            // The check and download stages share one counter, so resetting it here gives the
            // download its own three attempts.
            if (args.Status == ManagedUpdateStatus.UpdatesAvailable)
            {
                lock (counterSyncRoot)
                    downloadRetryCounter = 0;
                TryDownloadUpdates();
            }
            else if (args.Status == ManagedUpdateStatus.UpdateError)
                TryCheckForUpdates();
            else
                RaiseCheckForUpdatesCompleted(ManagedUpdateStatus.NotAvailable);
        }

        private void OnDownloadUpdatesStatusChanged(object sender, ManagedStatusEventArgs args)
        {
            UpdateManager.StatusChanged -= OnDownloadUpdatesStatusChanged;

            // Any other status counts as a failed download and is retried.
            if (args.Status == ManagedUpdateStatus.UpdatesReadyToInstall)
            {
                lock (counterSyncRoot)
                    downloadRetryCounter = 0;
                InstallUpdates();
            }
            else
                TryDownloadUpdates();
        }

        private void OnInstallationStatusChanged(object sender, ManagedStatusEventArgs args)
        {
            UpdateManager.StatusChanged -= OnInstallationStatusChanged;

            if (args.Status == ManagedUpdateStatus.Installed)
            {
                PlacesIconHelper.ClearIconCache();
                RaiseCheckForUpdatesCompleted(ManagedUpdateStatus.Installed);
            }
            else if (installRetryCounter < MaximumRetries)
            {
                lock (counterSyncRoot)
                {
                    ++installRetryCounter;
                    // A failed install starts a new check with fresh download attempts;
                    // installRetryCounter alone limits these full restarts to three.
                    downloadRetryCounter = 0;
                }

                TryCheckForUpdates();
            }
            else
                RaiseCheckForUpdatesCompleted(ManagedUpdateStatus.InstallError);
        }

        private void OnNetworkConnectivityChanged(object sender, EventArgs e)
        {
            // A restart here uses up one of the current stage's retries, because
            // TryCheckForUpdates increments downloadRetryCounter.
            if (CanUseNetwork && UpdateManager.Status != ManagedUpdateStatus.DownLoadingUpdates)
            {
                TryCheckForUpdates();
            }
        }
    }//class end
}//namespace end
