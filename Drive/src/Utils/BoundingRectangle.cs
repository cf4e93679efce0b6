/*
 * Represents a four-cornered region as points sorted by X and tests whether a point lies inside
 * it. Contains uses a simple range check when the two leftmost corners share an X, and otherwise a
 * same-side test against all four edges. Validate checks that all corners are equally far from
 * their average point.
 */
namespace Drive.Utils
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;

	public class BoundingRectangle
	{
		public readonly Point[] Points;

		public BoundingRectangle(Point p1, Point p2, Point p3, Point p4)
			: this(new Point[] { p1, p2, p3, p4 })
		{
		}

		public BoundingRectangle(IEnumerable<Point> points)
		{
			// Sorting by X is what lets Contains pick corners by index; every member reads indexes
			// 0 to 3, so fewer than four points throws.
			this.Points = points.OrderBy(o => o.X).ToArray();
		}

		//We can not assumse anything about mutual orientation between first and second pair of Points, so we just need to check Y or X projection of this pairs.
		public bool IsAxesAligned { get { return AreEqual(this.Points[0].X, this.Points[1].X); } }

		/// <summary>
		/// IsAxesAligned compares with Double.Epsilon, so it holds only when the two leftmost X
		/// values are exactly equal.
		/// </summary>
		public bool Contains(Point point)
		{			
			if (this.IsAxesAligned) 
			{ 
				// Left is the upper of the two leftmost corners and right the lower of the two
				// rightmost, and edges count as inside. For corners (0,0), (0,2), (3,0), (3,2),
				// left is (0,2) and right is (3,0), and (1,1) passes both ranges.
				var left = this.Points[0].Y > this.Points[1].Y ? this.Points[0] : this.Points[1];
				var right = this.Points[2].Y > this.Points[3].Y ? this.Points[3] : this.Points[2];
				return point.X >= left.X && point.X <= right.X && point.Y <= left.Y && point.Y >= right.Y; 
			} 
				
			// p1 and p3 are the leftmost and rightmost corners, and p2 and p4 the upper and lower
			// middle ones. With Y pointing up, p1, p4, p3, p2 run counterclockwise, so an inside
			// point gives a non-negative cross product for every edge.
			var p1 = this.Points[0]; 
			var p3 = this.Points[3]; 
			var p2 = this.Points[1].Y > this.Points[2].Y ? this.Points[1] : this.Points[2]; 
			var p4 = this.Points[1].Y > this.Points[2].Y ? this.Points[2] : this.Points[1]; 
			return this.GetCollinearity(p1, p4, point) >= 0 && 
			this.GetCollinearity(p4, p3, point) >= 0 && 
			this.GetCollinearity(p2, p1, point) >= 0 && 
			this.GetCollinearity(p3, p2, point) >= 0; 

		}


		public bool Validate()
		{
			double xc = (this.Points[0].X + this.Points[1].X + this.Points[2].X + this.Points[3].X) / 4;
			double yc = (this.Points[0].Y + this.Points[1].Y + this.Points[2].Y + this.Points[3].Y) / 4;

			var dist1 = Math.Pow(xc - this.Points[0].X, 2) + Math.Pow(yc - this.Points[0].Y, 2);
			var dist2 = Math.Pow(xc - this.Points[1].X, 2) + Math.Pow(yc - this.Points[1].Y, 2);
			var dist3 = Math.Pow(xc - this.Points[2].X, 2) + Math.Pow(yc - this.Points[2].Y, 2);
			var dist4 = Math.Pow(xc - this.Points[3].X, 2) + Math.Pow(yc - this.Points[3].Y, 2);

			// The tolerance is a billionth of the largest squared distance, floored at
			// Double.Epsilon so that four identical points still compare equal.
			var tolerance = Math.Max(Math.Max(Math.Max(dist1, dist2), Math.Max(dist3, dist4)) * 1e-9, Double.Epsilon);
			return this.AreEqual(dist1, dist2, tolerance) && this.AreEqual(dist1, dist3, tolerance) && this.AreEqual(dist1, dist4, tolerance);
		}

		private bool AreEqual(double lhs, double rhs, double epsi = Double.Epsilon)
		{
			return Math.Abs(lhs - rhs) < epsi;
		}

		/// <summary>
		/// Z component of the cross product of b−a and c−a: positive when c lies left of the line
		/// from a to b with Y up, and zero when the three points are collinear.
		/// </summary>
		private double GetCollinearity(Point a, Point b, Point c)
		{
			return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
		}
	}
}
