namespace Drive.Controls.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Drive.Common.Entities;

    /// <summary>
    /// TrackListItem control interface
    /// </summary>
    public interface ITrackListItem
    {
        /// <summary>
        /// Occurs when icon is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> IconTap;
        /// <summary>
        /// Occurs when description is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> DescriptionTap;

        /// <summary>
        /// Gets or sets track id
        /// </summary>
        uint TrackId { get; set; }
        /// <summary>
        /// Gets or sets track name
        /// </summary>
        string TrackName { get; set; }
        /// <summary>
        /// Gets or sets travel time
        /// </summary>
        string TravelTimeValue { get; set; }
        /// <summary>
        /// Gets or sets unit of travel time
        /// </summary>
        string TravelTimeUnit { get; set; }      
        /// <summary>
        /// Gets or sets a value indicating whether or not the route is blocked
        /// </summary>
        bool IsBlocked { get; set; }
        /// <summary>
        /// Sets the data for hours.
        /// </summary>
        IEnumerable<TrafficInfo> TrafficPattern { set; }
    }
}
