/*
 * Dashboard item list contract: look up by uint track id, test membership, add, insert at an
 * index, remove, and show a message for a time in milliseconds.
 */
using Drive.Controls.Interfaces;

namespace Drive.Presenters.Controls.Interfaces
{
    public interface IMyRouteDashboardPresenter
    {
        IMyRouteDashboardItem GetItemByTrackId(uint trackId);

        bool ContainsItem(IMyRouteDashboardItem item);

        void AddItem(IMyRouteDashboardItem item);

        void InsertItem(int index, IMyRouteDashboardItem item);

        void RemoveItem(IMyRouteDashboardItem item);

        void ShowMessage(string message, int durationMs);
    }
}
