using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// The content of one commute's pivot item: the commute's address, its tracks and when traffic
    /// was last updated.
    /// </summary>
    public class CommutePivotItemContent : UserControl, ICommutePivotItemContent
    {
        private readonly TextBlock addressText = new TextBlock();
        private readonly StackPanel tracksPanel = new StackPanel();
        private readonly TextBlock trafficUpdateText = new TextBlock();
        private IList<ITrackListItem> trackListItems = new List<ITrackListItem>();

        public CommutePivotItemContent()
        {
            var panel = new StackPanel();
            panel.Children.Add(addressText);
            panel.Children.Add(tracksPanel);
            panel.Children.Add(trafficUpdateText);
            Content = panel;
        }

        /// <summary>
        /// The tracks are shown in the order of the list.
        /// </summary>
        public IList<ITrackListItem> TrackListItems
        {
            get { return trackListItems; }
            set
            {
                trackListItems = value;
                tracksPanel.Children.Clear();
                foreach (var item in value)
                    tracksPanel.Children.Add((UIElement)item);
            }
        }

        public string CommuteAddress
        {
            set { addressText.Text = value; }
        }

        public string TrafficUpdateInfo
        {
            set { trafficUpdateText.Text = value; }
        }
    }
}
