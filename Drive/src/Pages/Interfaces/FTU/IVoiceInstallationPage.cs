/*
 * View contract for a voice installation page that an outside caller drives. The caller sets texts
 * and the page state, pushes download progress, opens error dialogs and turns the download button
 * on or off. The page reports clicks, retries and manage-maps requests back through five events.
 */
using System;
using Drive.FrameworkExtensions;
using Drive.Entities;

namespace Drive.Pages.Interfaces.FTU
{
    public interface IVoiceInstallationPage : IPage
    {
        bool SelectionMode { set; get; }
        string PageTitleText { set; }
        string SelectVoiceButtonTitleText { set; }
        string SelectVoiceButtonSubTitleText { set; }
        bool ShowNoneTTSMessage { set; }
        string SelectVoiceButtonSizeText { get; set; }
        /// <summary>
        /// Read-only in this contract, so the state can only be changed through SetPageState.
        /// </summary>
        VoiceInstallationPageState CurrentState { get; }

        event EventHandler<EventArgs> SelectVoiceButtonClick;
        event EventHandler<EventArgs> LeftButtonClick;
        event EventHandler<EventArgs> RightButtonClick;
        event EventHandler<EventArgs> RetryInstallation;
        event EventHandler<EventArgs> ManageMapsClick;

        void SetPageState(VoiceInstallationPageState newState);
        void UpdateDownloadProgress(double progress, string subtitle);
        void ShowNoConnectionDialog();
        void ShowInstalationErrorDialog();
        void ShowMemoryFullErrorDialog();
        void EnableDownloadButton(bool enable);
    }

    /// <summary>
    /// No explicit values, so Initial, Download, Completed and Skipped are 0 to 3 in that order.
    /// </summary>
    public enum VoiceInstallationPageState { Initial, Download, Completed, Skipped};
}
