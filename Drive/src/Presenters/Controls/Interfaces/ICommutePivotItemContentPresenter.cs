/*
 * Internal contract pairing an ICommute with its pivot content, a suggested flag, a call that
 * starts traffic updates, and Terminate.
 */
using Drive.Controls.Interfaces;
using Nokia.CALTATO;

namespace Drive.Presenters.Controls.Interfaces
{
    interface ICommutePivotItemContentPresenter
    {
        ICommutePivotItemContent PivotItemContent { get; }
        ICommute Commute { get; }
        bool IsSuggested { get; set; }

        void StartUpdatingTraffic();
        void Terminate();
    }
}
