using System;
using System.Windows;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for MyRouteDashboardItem
    /// </summary>
    public interface IMyRouteDashboardItem
    {
        /// <summary>
        /// Raised when a new track is saved to the local db.
        /// </summary>
        event EventHandler<EventArgs> NewTrackButtonClick;
        /// <summary>
        /// The track's unique id.
        /// </summary>
        uint TrackId { get; set; }

        /// <summary>
        /// The last time the user saw the estimation.
        /// </summary>
        TimeSpan LastEstimatedTime { get; set; }

        /// <summary>
        /// The size of the item.
        /// </summary>
        MyRouteDashboardItemSize ItemSize { get; set; }

        /// <summary>
        /// The state of the item (on-going, not started, etc).
        /// </summary>
        MyRouteDashboardItemState ItemState { get; set; }

        /// <summary>
        /// The destination name.
        /// </summary>
        string DestinationName { get; set; }

        /// <summary>
        /// The track name.
        /// </summary>
        string TrackName { get; set; }

        /// <summary>
        /// The estimation arrival time.
        /// </summary>
        string EstimationValue { get; set; }

        /// <summary>
        /// The esstimation arrival unit.
        /// </summary>
        string EstimationUnit { get; set; }

        /// <summary>
        /// The color of the text.
        /// </summary>
        bool IsDayColor { get; set; }

        /// <summary>
        /// Wheter the item is the main one.
        /// </summary>
        bool IsPrimary { get; set; }
    }
}
