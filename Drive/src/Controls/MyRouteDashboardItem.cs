using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// One track on the commute dashboard: destination, track name and the estimated time; in the
    /// NewTrack state it offers a button to record a new track.
    /// </summary>
    public class MyRouteDashboardItem : UserControl, IMyRouteDashboardItem
    {
        private readonly TextBlock destinationText = new TextBlock();
        private readonly TextBlock trackText = new TextBlock();
        private readonly TextBlock estimationValueText = new TextBlock();
        private readonly TextBlock estimationUnitText = new TextBlock();
        private readonly Button newTrackButton = new Button();
        private MyRouteDashboardItemState itemState;

        public event EventHandler<EventArgs> NewTrackButtonClick;

        public MyRouteDashboardItem()
        {
            var panel = new StackPanel();
            panel.Children.Add(destinationText);
            panel.Children.Add(trackText);
            panel.Children.Add(estimationValueText);
            panel.Children.Add(estimationUnitText);
            newTrackButton.Visibility = Visibility.Collapsed;
            newTrackButton.Click += (s, e) => { if (NewTrackButtonClick != null) NewTrackButtonClick(this, EventArgs.Empty); };
            panel.Children.Add(newTrackButton);
            Content = panel;
        }

        public uint TrackId { get; set; }

        public TimeSpan LastEstimatedTime { get; set; }

        public MyRouteDashboardItemSize ItemSize { get; set; }

        /// <summary>
        /// Goes to the visual state of the same name; only NewTrack shows the new-track button.
        /// </summary>
        public MyRouteDashboardItemState ItemState
        {
            get { return itemState; }
            set
            {
                itemState = value;
                newTrackButton.Visibility = value == MyRouteDashboardItemState.NewTrack ? Visibility.Visible : Visibility.Collapsed;
                VisualStateManager.GoToState(this, value.ToString(), false);
            }
        }

        public string DestinationName
        {
            get { return destinationText.Text; }
            set { destinationText.Text = value; }
        }

        public string TrackName
        {
            get { return trackText.Text; }
            set { trackText.Text = value; }
        }

        public string EstimationValue
        {
            get { return estimationValueText.Text; }
            set { estimationValueText.Text = value; }
        }

        public string EstimationUnit
        {
            get { return estimationUnitText.Text; }
            set { estimationUnitText.Text = value; }
        }

        public bool IsDayColor { get; set; }

        public bool IsPrimary { get; set; }
    }
}
