using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Drive.Common.Assets.i18n;
using Drive.Common.Entities;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// One track of a commute in the commute list: tapping the icon or the description is reported
    /// separately. The traffic pattern shows how much of the track runs at each traffic level.
    /// </summary>
    public class TrackListItem : UserControl, ITrackListItem
    {
        private readonly Button icon = new Button { Name = "StartIconButton", Content = StringResources.wp7_drive_start_navigation_btn };
        private readonly StackPanel description = new StackPanel();
        private readonly TextBlock nameText = new TextBlock();
        private readonly TextBlock travelTimeValueText = new TextBlock();
        private readonly TextBlock travelTimeUnitText = new TextBlock();
        private readonly TextBlock trafficText = new TextBlock();
        private bool isBlocked;

        public event EventHandler<GestureEventArgs> IconTap;
        public event EventHandler<GestureEventArgs> DescriptionTap;

        public TrackListItem()
        {
            description.Children.Add(nameText);
            description.Children.Add(travelTimeValueText);
            description.Children.Add(travelTimeUnitText);
            description.Children.Add(trafficText);
            icon.Tap += (s, e) => { if (IconTap != null) IconTap(this, e); };
            description.Tap += (s, e) => { if (DescriptionTap != null) DescriptionTap(this, e); };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(icon);
            panel.Children.Add(description);
            Content = panel;
        }

        public uint TrackId { get; set; }

        public string TrackName
        {
            get { return nameText.Text; }
            set { nameText.Text = value; }
        }

        public string TravelTimeValue
        {
            get { return travelTimeValueText.Text; }
            set { travelTimeValueText.Text = value; }
        }

        public string TravelTimeUnit
        {
            get { return travelTimeUnitText.Text; }
            set { travelTimeUnitText.Text = value; }
        }

        /// <summary>
        /// A blocked track is shown dimmed.
        /// </summary>
        public bool IsBlocked
        {
            get { return isBlocked; }
            set
            {
                isBlocked = value;
                Opacity = value ? 0.4 : 1.0;
            }
        }

        /// <summary>
        /// Shown as the share (percent of its length) of the track per traffic level, e.g. "0: 80% 2: 20%"; null clears it.
        /// </summary>
        public IEnumerable<TrafficInfo> TrafficPattern
        {
            set
            {
                trafficText.Text = value == null ? string.Empty
                    : string.Join(" ", value.Select(t => string.Format("{0}: {1:0}%", t.Level, t.PercentLength)));
            }
        }
    }
}
