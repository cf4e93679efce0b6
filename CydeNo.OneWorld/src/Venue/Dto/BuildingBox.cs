using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the boundingbox object of the venue that gives the area covered by the building.
    /// </summary>
    [DataContract]
    public class BuildingBox : SpatialObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildingBox"/> class.
        /// </summary>
        public BuildingBox()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildingBox"/> class with a specified rectangle.
        /// </summary>
        /// <param name="rectangle">A rectangle.</param>
        public BuildingBox(LocationRectangle rectangle)
        {
            // Point 0 is north/west and point 1 is south/east. The latitude and longitude getters
            // below rely on this order.
            this.BoundingPoints = new List<double[]>
            {
                new[] { rectangle.North, rectangle.West },
                new[] { rectangle.South, rectangle.East }
            };
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the list of bounding boxes.
        /// </summary>
        [DataMember(Name = "bb")]
        public List<double[]> BoundingPoints { get; set; }

        /// <summary>
        /// Gets whether the bounding box is valid.
        /// </summary>
        public bool IsValid
        {
            // BoundingPoints must be set; a null list or a null pair is not treated as invalid
            // here.
            get
            {
                // Check for wrong data pairs, we're expecting 2 elements for north/west and then south/east.
                if (this.BoundingPoints.Count != 2) return false;

                // Check that each pair contains ONLY 2 items.
                return  this.BoundingPoints[0].Length == 2 &&
                        this.BoundingPoints[1].Length == 2;
            }
        }

        /// <summary>
        /// Gets the maximum latitude.
        /// </summary>
        public double MaxLatitude
        {
            get
            {
                return this.BoundingPoints[0][0];
            }
        }

        /// <summary>
        /// Gets the minimum latitude.
        /// </summary>
        public double MinLatitude
        {
            get
            {
                return this.BoundingPoints[1][0];
            }
        }

        /// <summary>
        /// Gets the maximum longitude.
        /// </summary>
        public double MaxLongitude
        {
            get
            {
                return this.BoundingPoints[1][1];
            }
        }

        /// <summary>
        /// Gets the minimum longitude.
        /// </summary>
        public double MinLongitude
        {
            get
            {
                return this.BoundingPoints[0][1];
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Compares two instances of the <see cref="BuildingBox"/> class based on their latitude.
        /// </summary>
        /// <param name="box1">A first instance to compare.</param>
        /// <param name="box2">A second instance to compare.</param>
        /// <returns>
        /// 1 if the first bounding box is bigger, -1 if the second is, and 0 there is no difference between them.
        /// </returns>
        public static int CompareLatitudes(BuildingBox box1, BuildingBox box2)
        {
            // Returns 1 only when box1 lies wholly north of box2, with its south edge above box2's
            // north edge. For example, 10..12 against 5..8 gives 1. Overlapping ranges give 0.
            if (box1.MaxLatitude > box2.MaxLatitude && box1.MinLatitude > box2.MaxLatitude)
            {
                return 1;
            }

            if (box2.MaxLatitude > box1.MaxLatitude && box2.MinLatitude > box1.MaxLatitude)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Compares two instances of the <see cref="BuildingBox"/> class.
        /// </summary>
        /// <param name="box1">A first instance to compare.</param>
        /// <param name="box2">A second instance to compare.</param>
        /// <returns>
        /// 1 if the first bounding box is bigger than the second, -1 if the second is, and 0 there is no difference between them.
        /// </returns>
        public static int Compare(BuildingBox box1, BuildingBox box2)
        {
            // Same Id is checked before validity, so two invalid boxes with one Id still compare
            // as 0.
            if (box1.Id == box2.Id)
            {
                return 0;
            }

            // Invalid boxes cannot be ordered and count as equal to anything.
            if (!box1.IsValid || !box2.IsValid)
            {
                return 0;
            }

            if (box1.MaxLatitude > box2.MaxLatitude && box1.MinLatitude > box2.MaxLatitude)
            {
                return 1;
            }

            if (box2.MaxLatitude > box1.MaxLatitude && box2.MinLatitude > box1.MaxLatitude)
            {
                return -1;
            }

            // Longitude breaks the tie only when latitudes overlap. The box wholly east of the
            // other is the greater.
            if (box1.MaxLongitude > box2.MaxLongitude && box1.MinLongitude > box2.MaxLongitude)
            {
                return 1;
            }

            if (box2.MaxLongitude > box1.MaxLongitude && box2.MinLongitude > box1.MaxLongitude)
            {
                return -1;
            }

            // One box might fit into another. Size should then describe if they are the same width & height.
            if (box1.MaxLatitude > box2.MaxLatitude) return 1;
            if (box2.MaxLatitude > box1.MaxLatitude) return -1;
            if (box1.MaxLongitude > box2.MaxLongitude) return 1;
            if (box2.MaxLongitude > box1.MaxLongitude) return -1;

            return 0;
        }

        /// <summary>
        /// Compares the longitudes of the bounding boxes.
        /// </summary>
        /// <param name="box2">A second bounding box to compare.</param>
        /// <returns>Returns <c>true</c> if the longitudes overlap; otherwise, <c>false</c>.</returns>
        public bool CompareLongitudes(BuildingBox box2)
        {
            // Comparisons are strict, so ranges that only touch at an edge count as overlapping.
            // Ranges are not wrapped across the anti-meridian.
            if (this.MaxLongitude > box2.MaxLongitude && this.MinLongitude > box2.MaxLongitude)
            {
                return false;
            }

            if (box2.MaxLongitude > this.MaxLongitude && box2.MinLongitude > this.MaxLongitude)
            {
                return false;
            }
            return true;
        }

        #endregion // Methods
    }
}
