using System.Collections.Generic;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for the content of the commute panel pivot items
    /// </summary>
    public interface ICommutePivotItemContent
    {
        /// <summary>
        /// List of the track items
        /// </summary>
        IList<ITrackListItem> TrackListItems { get; set; }

        /// <summary>
        /// Commute address as readable string
        /// </summary>
        string CommuteAddress { set; }

        /// <summary>
        /// Info about traffic update
        /// </summary>
        string TrafficUpdateInfo { set; }
    }
}
