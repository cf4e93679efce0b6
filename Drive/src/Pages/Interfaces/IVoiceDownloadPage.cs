/*
 * View contract for a list of downloadable voices. The caller adds, removes, clears and finds
 * NotInstalledVoiceItem entries, mostly by an int voice id. It also drives per-item progress,
 * subtitle and install start or cancel. It turns a loading screen on or off, shows dialogs and
 * exposes the page's NavigationContext.
 */
using System;
using System.Windows.Navigation;
using Drive.Controls;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface IVoiceDownloadPage : IPage
    {
        ScrollableContainer PageScrollableContainer { get; }
        NavigationContext PageNavigationContext { get; }

        bool IsNotInstalledVoicesListEmpty();
        void AddVoiceItem(NotInstalledVoiceItem uiElement);
        void RemoveVoiceItem(NotInstalledVoiceItem uiElement);
        void ClearVoiceList();
        void HideLoadingScreen();
        /// <summary>
        /// These calls address items by voice id, while Add and Remove take the item itself.
        /// </summary>
        void InstallationCancelled(int voiceId);
        void InstallationStarted(int voiceId);
        void ScrollToVoiceItem(int voiceId);
        void ShowDialog(Dialog dialog);
        void ShowGoOnlineDialog(string message, Action action);
        void ShowLoadingScreen();
        /// <summary>
        /// Progress is an int here, while the installation pages take a double.
        /// </summary>
        void UpdateItemProgress(int voiceId, int progress);
        void UpdateItemSubtitle(int voiceId, string subtitle);
        void UpdateScrolButtons();
        /// <summary>
        /// Finds the item object for a voice id, which a caller can then pass to RemoveVoiceItem.
        /// </summary>
        NotInstalledVoiceItem GetVoiceItemById(int voiceId);
        void ResetUI();
    }
}
