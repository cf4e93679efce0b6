using System.Linq;
using System.Windows;
using System.Windows.Media;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Keeps the commute dashboard's items (one per track) and shows its messages for a while.
    /// </summary>
    public class MyRouteDashboardPresenter : IMyRouteDashboardPresenter
    {
        private readonly IMyRouteDashboard dashboard;
        private Deferred hideMessage;

        public MyRouteDashboardPresenter(IMyRouteDashboard dashboard)
        {
            this.dashboard = dashboard;
        }

        public IMyRouteDashboardItem GetItemByTrackId(uint trackId)
        {
            return dashboard.Items.OfType<IMyRouteDashboardItem>().FirstOrDefault(item => item.TrackId == trackId);
        }

        public bool ContainsItem(IMyRouteDashboardItem item)
        {
            return dashboard.Items.Contains(item as UIElement);
        }

        public void AddItem(IMyRouteDashboardItem item)
        {
            dashboard.Items.Add((UIElement)item);
        }

        public void InsertItem(int index, IMyRouteDashboardItem item)
        {
            dashboard.Items.Insert(index, (UIElement)item);
        }

        public void RemoveItem(IMyRouteDashboardItem item)
        {
            dashboard.Items.Remove(item as UIElement);
        }

        /// <summary>
        /// Shows the message and hides it again after the duration; a newer message restarts the time.
        /// </summary>
        public void ShowMessage(string message, int durationMs)
        {
            if (hideMessage != null)
                hideMessage.Cancel();
            dashboard.ShowMessage(message, new SolidColorBrush(Colors.White), new SolidColorBrush(Colors.Black));
            hideMessage = Deferred.Execute(() => dashboard.ShowMessage(null, null, null), durationMs);
        }
    }
}
