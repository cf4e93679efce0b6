using System;
using System.Linq;
using System.Windows;
using Nokia.CALTATO;

namespace Drive.Utils
{
    /// <summary>
    /// A Field of view that has a T-shaped box for looking forward, eg. used for aligning the right lane in intersecions
    /// </summary>
    public class TeeBoxFieldOfView : FieldOfView
    {
        /// <summary>
        /// Default sizes of the stem and bar, passed as distances to
        /// GeoHelper.GetCoordinatesByDistance.
        /// </summary>
        private const double DEFAULT_STEM_WIDTH = 50.0;
        private const double DEFAULT_STEM_LENGTH = 50.0;
        private const double DEFAULT_BAR_WIDTH = 50.0;
        private const double DEFAULT_BAR_LENGTH = 75.0;

        private BoundingRectangle stemBounds;
        private BoundingRectangle barBounds;

        public double StemWidth { get; set; }
        public double StemLength { get; set; }
        public double BarWidth { get; set; }
        public double BarLength { get; set; }

        /// <summary>
        /// The base is given 8 points: four corners for the stem and four for the bar, in the order
        /// GetFovPoints returns them.
        /// </summary>
        public TeeBoxFieldOfView()
            : base(8) // 8 points
        {
            StemWidth = DEFAULT_STEM_WIDTH;
            StemLength = DEFAULT_STEM_LENGTH;
            BarWidth = DEFAULT_BAR_WIDTH;
            BarLength = DEFAULT_BAR_LENGTH;

            // Rebuilds the antimeridian flag and the two screen rectangles each time the points
            // move, so Contains sees the current area.
            positionUpdated += OnPositionUpdated;
        }

        /// <summary>
        /// True if the point falls in the stem box or the bar box; each test is an axis-aligned
        /// rectangle over that part's four screen points.
        /// </summary>
        public override bool Contains(IGeoCoordinates coordinate)
        {
            var point = GetPoint(coordinate);
            // No need to check the other sub-areas as there is no overlap
            if (stemBounds.Contains(point))
            {
                return true;
            }

            if (barBounds.Contains(point))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The stem starts at the car, StemWidth wide, and runs StemLength along the course. The
        /// bar sits on its far end, BarLength across and BarWidth deep. With the defaults the bar
        /// reaches (75 - 50) / 2 = 12.5 beyond each side of the stem.
        /// </summary>
        protected override IGeoCoordinates[] GetFovPoints(IGeoCoordinates position)
        {
            // Perpendiculars to the course, wrapped by NormalizeAngle.
            var leftBearing = NormalizeAngle(position.Course - 90);
            var rightBearing = NormalizeAngle(position.Course + 90);

            // Stem's near line
            var nearLeft = GeoHelper.GetCoordinatesByDistance(position, leftBearing, this.StemWidth / 2);
            var nearRight = GeoHelper.GetCoordinatesByDistance(position, rightBearing, this.StemWidth / 2);

            // Stem's far line
            var farLeft = GeoHelper.GetCoordinatesByDistance(nearLeft, position.Course, this.StemLength);
            var farRight = GeoHelper.GetCoordinatesByDistance(nearRight, position.Course, this.StemLength);

            // Bar's near line
            var bnearLeft = GeoHelper.GetCoordinatesByDistance(farLeft, leftBearing, (this.BarLength - this.StemWidth) / 2);
            var bnearRight = GeoHelper.GetCoordinatesByDistance(farRight, rightBearing, (this.BarLength - this.StemWidth) / 2);
            // Bar's far line
            var bfarLeft = GeoHelper.GetCoordinatesByDistance(bnearLeft, position.Course, this.BarWidth);
            var bfarRight = GeoHelper.GetCoordinatesByDistance(bnearRight, position.Course, this.BarWidth);

            // Stem corners first, then bar corners. OnPositionUpdated relies on this split at
            // index 4.
            return new IGeoCoordinates[] { nearLeft, farLeft, nearRight, farRight,
                    bnearLeft, bfarLeft, bnearRight, bfarRight };
        }

        private void OnPositionUpdated()
        {
            // Antimeridian - Flag this, so Contains can calculate it properly
            if ((Math.Abs(Points[0].Longitude - Points[3].Longitude) > 10) ||
                (Math.Abs(Points[4].Longitude - Points[7].Longitude) > 10))
            {
                this.crossingAntimeridian = true;
            }
            else
            {
                this.crossingAntimeridian = false;
            }

            // We need to create a bounding rectangle over the two subareas
            var screenPoints = Points.Select(i => GetPoint(i)).ToArray();
            stemBounds = new BoundingRectangle(screenPoints.Take(4));
            barBounds = new BoundingRectangle(screenPoints.Skip(4));
        }
    }
}
