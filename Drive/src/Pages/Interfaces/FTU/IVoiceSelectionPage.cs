/*
 * Voice selection list view contract: a caller adds NotInstalledVoiceItem entries, asks for an
 * item's int position and scrolls to it, and the page raises PageLoaded.
 */
using System;
using Drive.FrameworkExtensions;
using Drive.Entities;
using Drive.Controls;

namespace Drive.Pages.Interfaces.FTU
{
    public interface IVoiceSelectionPage : IPage
    {
        ScrollableContainer PageScrollableContainer { get; }

        void AddItemToVoiceList(NotInstalledVoiceItem voiceItem);
        int GetItemInxed(NotInstalledVoiceItem selectedVoiceItem);
        void ScrollToVoiceItem(NotInstalledVoiceItem voiceItem);

        event EventHandler<EventArgs> PageLoaded;
    }
}
