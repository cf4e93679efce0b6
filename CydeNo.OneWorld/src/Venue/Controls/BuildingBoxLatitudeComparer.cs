namespace CydeNo.OneWorld.Venue.Controls
{
    using System.Collections.Generic;

    using CydeNo.OneWorld.Venue.Dto;

    /// <summary>
    /// BuildingBox latitude comparer.
    /// </summary>
    internal class BuildingBoxLatitudeComparer : IComparer<BuildingBox>
    {
        /// <summary>
        /// Compares latitudes.
        /// </summary>
        /// <param name="box1">BuildingBox instance.</param>
        /// <param name="box2">BuildingBox instance.</param>
        /// <returns>Returns an integer indicating which BuildingBox has the most left latitude.</returns>
        public int Compare(BuildingBox box1, BuildingBox box2)
        {
            // Ordering comes entirely from BuildingBox.CompareLatitudes.
            return BuildingBox.CompareLatitudes(box1, box2);
        }
    }
}
