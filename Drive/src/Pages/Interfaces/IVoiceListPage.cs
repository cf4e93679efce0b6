/*
 * Installed-voice list view contract: the caller clears and fills the list with InstalledVoiceItem
 * entries, reads or sets the selected one, scrolls to an item and shows an updating message or
 * dialogs.
 */
using System;
using Drive.Controls;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface IVoiceListPage : IPage
    {
        InstalledVoiceItem SelectedVoiceListItem { get; set; }
        ScrollableContainer PageScrollableContainer { get; }

        void ShowUpdatingListMessage();
        void HideUpdatingListMessage();
        void AddVoiceItem(InstalledVoiceItem noneItem);
        void ClearVoiceList();

        /// <summary>
        /// The only page event, used to ask for downloading new voices.
        /// </summary>
        event EventHandler<EventArgs> DownloadNewButtonClick;

        void ShowDialog(Dialog dialog);

        void ScrollToVoiceItem(InstalledVoiceItem voiceItem);
    }
}
