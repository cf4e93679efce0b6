/*
 * Field of view shaped as a cone ahead of the course. Its two points lie ConeLength away at the
 * course minus and plus half of ConeAngle. Contains tests a point's bearing and distance against
 * the last position passed to UpdatePosition.
 */
namespace Drive.Utils
{
	using Nokia.CALTATO;
	using System;

	public class ConeFieldOfView : FieldOfView
	{
		private static double DEFAULT_CONE_LENGTH = 250;
		private static double DEFAULT_CONE_ANGLE = 45;

		public double ConeLength { get; set; }
		public double ConeAngle { get; set; }

		public ConeFieldOfView() : base(2)
		{
			this.ConeLength = DEFAULT_CONE_LENGTH;
			this.ConeAngle = DEFAULT_CONE_ANGLE;
		}

		public override bool Contains(IGeoCoordinates point)
		{
			// 90 − Course expresses the heading in the same east-based, counterclockwise angle
			// that Atan2 of latitude over longitude returns.
			var leftBorder = 90 - this.previousPosition.Course;
			var angle = GeoHelper.RadianToDegree(Math.Atan2(point.Latitude - this.previousPosition.Latitude, point.Longitude - this.previousPosition.Longitude));
			// Wraps the difference into the range −180 to 180: an angle of 170 against a heading
			// of −170 gives −20.
			var delta = ((angle - leftBorder) % 360 + 540) % 360 - 180;
			return Math.Abs(delta) <= this.ConeAngle / 2 && GeoHelper.GetDistanceBetween(this.previousPosition, point) <= this.ConeLength;
		}

		protected override IGeoCoordinates[] GetFovPoints(IGeoCoordinates position)
		{
			return new IGeoCoordinates[] { 	GeoHelper.GetCoordinatesByDistance(position, this.NormalizeAngle(position.Course - this.ConeAngle / 2), this.ConeLength),
											GeoHelper.GetCoordinatesByDistance(position, this.NormalizeAngle(position.Course + this.ConeAngle / 2), this.ConeLength) };
		}
	}
}
