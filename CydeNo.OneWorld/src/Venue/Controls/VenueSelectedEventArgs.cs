using System;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.OneWorld.Venue.Controls
{
    /// <summary>
    /// Contains information about a venue selection.
    /// </summary>
    public class VenueSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VenueSelectedEventArgs"/> class.
        /// </summary>
        /// <param name="buildingId">Building Id.</param>
        /// <param name="buildingBoundingBox">Building bounding box.</param>
        /// <param name="spaceId">Space Id.</param>
        /// <param name="failed">if set to true the venue was not successfully selected.</param>
        public VenueSelectedEventArgs(string buildingId, LocationRectangle buildingBoundingBox, string spaceId, bool failed)
        {
            // Values are stored exactly as passed, nulls included. The private setters keep every
            // handler seeing the same values.
            this.BuildingId = buildingId;
            this.BuildingBoundingBox = buildingBoundingBox;
            this.SpaceId = spaceId;
            this.SelectionFailed = failed;
        }

        /// <summary>
        /// Gets the building id.
        /// </summary>
        /// <value>
        /// The building id.
        /// </value>
        public string BuildingId { get; private set; }

        /// <summary>
        /// Gets the building bounding box.
        /// </summary>
        /// <value>
        /// The building bounding box.
        /// </value>
        public LocationRectangle BuildingBoundingBox { get; private set; }

        /// <summary>
        /// Gets the space id.
        /// </summary>
        /// <value>
        /// The space id.
        /// </value>
        public string SpaceId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the venue was not succesfully selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if selection failed; otherwise, <c>false</c>.
        /// </value>
        public bool SelectionFailed { get; private set; }
    }
}
