/*
 * Manages a page listing voices that are not yet installed, and exposes operations that the page's
 * caller drives through IVoiceDownloadPage. Items are added, removed or cleared from one stack
 * panel and are later found by id. A download moves through three calls: InstallationStarted locks
 * every other item, UpdateItemProgress moves the chosen item between visual states, and
 * InstallationCancelled or ResetUI re-enables all items. Id lookups that find nothing are ignored
 * by the progress and subtitle updates.
 */
namespace Drive.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Phone.Controls;
    using Drive.Common.Assets.i18n;
    using Drive.Controls;
    using Drive.FrameworkExtensions;
    using Drive.Pages.Interfaces;
    using Drive.Utils;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using System.Windows.Media.Animation;

    public partial class VoiceDownloadPage : ApplicationPage, IVoiceDownloadPage
    {
        #region Properties
        public NavigationContext PageNavigationContext
        {
            get { return NavigationContext; }
        }

        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }
        #endregion

        public VoiceDownloadPage()
        {
            InitializeComponent();
        }

        #region IVoiceDownloadPage implementation
        public bool IsNotInstalledVoicesListEmpty()
        {
            return NotInstalledVoicesList.Children.Count == 0;
        }

        public void ShowDialog(Dialog dialog)
        {
            dialog.Show(this, 0);
        }

        public void ShowGoOnlineDialog(string message, Action action)
        {
            CommonDialogHelper.ShowGoOnlineDialog(message, action, this);
        }

        public void InstallationStarted(int voiceId)
        {
            // The foreach casts every child, so the list must hold only NotInstalledVoiceItem
            // elements. Only the item with the matching id stays enabled, which stops a second
            // download from being started.
            foreach (NotInstalledVoiceItem item in NotInstalledVoicesList.Children)
            {
                if (item.Id != voiceId)
                {
                    VisualStateManager.GoToState(item, "Disabled", false);
                    item.IsEnabled = false;
                }
                else
                {
                    VisualStateManager.GoToState(item, "PreparingDownload", false);
                    item.IsEnabled = true;
                }
            }
        }

        public void InstallationCancelled(int voiceId)
        {
            var item = GetVoiceItemById(voiceId);
            
            if (item != null)
            {
                // Progress is cleared before ResetUI, which restores only the enabled state,
                // subtitle and visual state. Without this, the cancelled item would keep its old
                // percentage.
                item.Progress = 0;
            }

            ResetUI();
        }

        public void UpdateItemProgress(int voiceId, int progress)
        {
            var item = GetVoiceItemById(voiceId);
            
            if (item != null)
            {
                item.Progress = progress;
                // The subtitle shows the stored progress value, so it matches the value assigned
                // just above.
                item.SubTitle = String.Format(StringResources.wp7_drive_downloading_persentage_voice_not, item.Progress);

                // A progress of 0 keeps the item in PreparingDownload, while 1 or more switches it
                // to Downloading, for example 1 → "Downloading".
                string state = progress < 1 ? "PreparingDownload" : "Downloading";
                VisualStateManager.GoToState(item, state, false);
            }
        }

        public void UpdateItemSubtitle(int voiceId, string subtitle)
        {
            var item = GetVoiceItemById(voiceId);
            
            if (item != null)
            {
                item.SubTitle = subtitle;
            }
        }

        public void ShowLoadingScreen()
        {
            if (BeforeLoadedUIBlock.Visibility != Visibility.Visible)
            {
                BeforeLoadedUIBlock.Visibility = Visibility.Visible;
            }
        }

        public void HideLoadingScreen()
        {
            BeforeLoadedUIBlock.Visibility = Visibility.Collapsed;
        }

        public void UpdateScrolButtons()
        {
            // Forces a layout pass first so the scroll buttons are computed from the current
            // children rather than stale sizes.
            NotInstalledVoicesList.UpdateLayout();
            PageScrollableContainer.UpdateScrollButtons();
        }

        public void ClearVoiceList()
        {
            NotInstalledVoicesList.Children.Clear();
        }

        public void AddVoiceItem(NotInstalledVoiceItem uiElement)
        {
            this.NotInstalledVoicesList.Children.Add(uiElement);
        }

        public void RemoveVoiceItem(NotInstalledVoiceItem uiElement)
        {
            this.NotInstalledVoicesList.Children.Remove(uiElement);
        }

        public void ScrollToVoiceItem(int voiceId)
        {
            Deferred.Execute(() =>
            {
                // The lookup happens inside the deferred callback, so it sees the list as it is
                // when the callback runs. If no item matches, IndexOf(null) gives -1 and that
                // value is passed to ScrollToIndex.
                var item = GetVoiceItemById(voiceId);
                ScrollableContainer.ScrollToIndex(NotInstalledVoicesList.Children.IndexOf(item), true);
            });
        }

        public NotInstalledVoiceItem GetVoiceItemById(int voiceId)
        {
            // Checks the type before casting, so non-voice children are skipped. The result is
            // null when no id matches, and the first match wins on duplicate ids.
            return NotInstalledVoicesList.Children
                                  .FirstOrDefault(v => v is NotInstalledVoiceItem &&
                                                  (v as NotInstalledVoiceItem).Id == voiceId)
                                  as NotInstalledVoiceItem;
        }

        public void ResetUI()
        {
            const string stateHasUpdate = "HasUpdate";
            const string stateNormalVoice = "NormalVoice";

            foreach (NotInstalledVoiceItem item in NotInstalledVoicesList.Children)
            {
                item.IsEnabled = true;
                // Replaces the download percentage text written by UpdateItemProgress with the
                // item's original subtitle.
                item.SubTitle = item.InitialSubtitle;
                // Items with a pending update return to HasUpdate, and all others return to
                // NormalVoice.
                VisualStateManager.GoToState(item, (item.HasUpdate)
                    ? stateHasUpdate : stateNormalVoice, false);
            }
        }
        #endregion
    }
}
