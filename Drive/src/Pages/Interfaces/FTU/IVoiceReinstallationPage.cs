/*
 * Voice reinstallation view contract: a caller reads or sets InstallState, feeds progress with an
 * overall text, marks completion and shows dialogs, while the page raises yes and no events.
 */
using Drive.FrameworkExtensions;
using System;


namespace Drive.Pages.Interfaces.FTU
{
    public interface IVoiceReinstallationPage : IPage
    {        
        bool InstallState { get; set; }

        event EventHandler<EventArgs> YesButtonClick;
        event EventHandler<EventArgs> NoButtonClick;

        void UpdateDownloadProgress(double progress, string subtitle, string overallProcessText);
        void UpdateCompleted();
        void ShowDialog(Dialog dialog);
    }
}
