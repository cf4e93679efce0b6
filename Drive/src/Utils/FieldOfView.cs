/*
 * Abstract base for a field of view that follows a moving position; a subclass supplies the
 * initial points through GetFovPoints and its own Contains test. The first UpdatePosition measures
 * how many degrees make one meter at that spot and builds the points. Later updates move every
 * point by the change in position, rotate it around the new position by the change in course, then
 * raise positionUpdated. Reset forces the next update to rebuild the points, and the meter scale
 * also drives the flat-plane distance.
 */
namespace Drive.Utils 
{ 
	using System; 
	using System.Device.Location; 
	using System.Windows; 
 
	using Nokia.CALTATO; 
 
	//FOV - field of view 
	public abstract class FieldOfView 
	{ 
		protected const double SIZE_THRESHOLD = 10; 

		/// <summary>
		/// Null until the first update and again after Reset; otherwise holds a copy of the last
		/// position's latitude, longitude and course.
		/// </summary>
		protected IGeoCoordinates previousPosition; 
		/// <summary>
		/// Degrees of latitude and longitude per meter, measured once at the first position after
		/// construction or Reset and reused as the position moves.
		/// </summary>
		protected double latitudeMeter; 
		protected double longitudeMeter; 

		protected bool crossingAntimeridian; 

		/// <summary>
		/// Number of points the update loop moves; GetFovPoints must return at least this many.
		/// </summary>
		public readonly int NumberOfPoints; 
		public IGeoCoordinates[] Points { get; private set; } 

		public event Action positionUpdated; 

		public FieldOfView(int numberOfPoints) 
		{ 
			this.NumberOfPoints = numberOfPoints; 
		} 

		public void UpdatePosition(GeoCoordinate position) 
		{ 
			this.UpdatePosition(GeoHelper.ToNMAACoordinates(position)); 
		} 

		public void UpdatePosition(IGeoCoordinates position) 
		{ 
			if (this.previousPosition == null) 
			{ 
				this.SetMeterValues(position); 
				this.Points = this.GetFovPoints(position);	 
				// A new object is stored rather than the caller's position, so the fields copied
				// below leave the caller's coordinates unchanged.
				this.previousPosition = new GeoCoordinates(0, 0); 
			} 
			else 
			{ 
				var deltaLatitude = position.Latitude - this.previousPosition.Latitude; 
				var deltaLongitude = position.Longitude - this.previousPosition.Longitude ; 
				var deltaCourse = position.Course - this.previousPosition.Course; 

				for (int i = 0; i < this.NumberOfPoints; i++) 
				{ 
					var latitude = this.Points[i].Latitude + deltaLatitude; 
					var longitude = this.Points[i].Longitude + deltaLongitude; 

					this.Points[i] = new GeoCoordinates(this.NormalizeLatitude(latitude), this.NormalizeLongitude(longitude)); 

					if (deltaCourse != 0) 
					{ 
						// The sign flip turns the counterclockwise rotation in RotatePoint into a
						// clockwise one, matching a course that grows clockwise. When the course
						// goes from 0 to 90, a point straight ahead to the north ends up to the
						// east.
						this.Points[i] = this.RotatePoint(this.Points[i], -deltaCourse, position); 
					} 
				} 
			} 

			this.previousPosition.Longitude = position.Longitude; 
			this.previousPosition.Latitude = position.Latitude; 
			this.previousPosition.Course = position.Course; 

			if (this.positionUpdated != null) 
			{ 
				this.positionUpdated(); 
			} 
		} 

		public void Reset() 
		{ 
			// Points are kept until the next update replaces them.
			this.previousPosition = null; 
		} 

		public abstract bool Contains(IGeoCoordinates point); 

		protected abstract IGeoCoordinates[] GetFovPoints(IGeoCoordinates position); 

		public bool Contains(GeoCoordinate point) 
		{ 
			return this.Contains(GeoHelper.ToNMAACoordinates(point)); 
		} 

		public GeoRect GetBoundingBox() 
		{ 
			var fovBounds = new GeoRect(); 

			double maxLatitude = double.MinValue; 
			double minLatitude = double.MaxValue; 
			double maxLongitude = double.MinValue; 
			double minLongitude = double.MaxValue; 

			foreach (var point in this.Points) 
			{ 
				if (point.Latitude > maxLatitude) 
				{ 
					maxLatitude = point.Latitude; 
				} 

				if (point.Latitude < minLatitude) 
				{ 
					minLatitude = point.Latitude; 
				} 

				if (point.Longitude > maxLongitude) 
				{ 
					maxLongitude = point.Longitude; 
				} 

				if (point.Longitude < minLongitude) 
				{ 
					minLongitude = point.Longitude; 
				} 
			} 

			fovBounds.North = maxLatitude; 
			fovBounds.South = minLatitude; 

			// A longitude span of 10 degrees or more is taken as a box that crosses the
			// antimeridian, so East and West swap: points at 179 and −179 give East −179 and West
			// 179.
			if (maxLongitude - minLongitude < SIZE_THRESHOLD) 
			{ 
				fovBounds.East = maxLongitude; 
				fovBounds.West = minLongitude; 
			} 
			else 
			{ 
				fovBounds.East = minLongitude; 
				fovBounds.West = maxLongitude; 
			} 

			return fovBounds; 
		} 

		public double GetDistanceBetween(GeoCoordinate c1, GeoCoordinate c2) 
		{ 
			return this.GetDistanceBetween(GeoHelper.ToNMAACoordinates(c1), GeoHelper.ToNMAACoordinates(c2)); 
		} 

		public double GetDistanceBetween(IGeoCoordinates c1, IGeoCoordinates c2) 
		{ 
			var p1 = GetPoint(c1); 
			var p2 = GetPoint(c2); 
			// GetPoint divides degrees by degrees per meter, so this is a flat-plane distance in
			// meters, valid only after the first UpdatePosition has set the scale.
			return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2)); 
		} 

		protected void SetMeterValues(IGeoCoordinates position) 
		{ 
			IGeoCoordinates tmp; 

			tmp = GeoHelper.GetCoordinatesByDistance(position, 90, 1); 
			this.longitudeMeter = Math.Abs(tmp.Longitude - position.Longitude); 

			tmp = GeoHelper.GetCoordinatesByDistance(position, 180, 1); 
			this.latitudeMeter = Math.Abs(tmp.Latitude - position.Latitude); 
		} 

		protected double NormalizeAngle(double angle) 
		{ 
			// Wraps only once, so inputs from −360 to 720 come back in range: −30 gives 330 and
			// 370 gives 10.
			if (angle < 0) 
			{ 
				angle = 360 + angle; 
			} 
			else if (angle > 360) 
			{ 
				angle = angle - 360; 
			} 

			return angle; 
		} 

		protected double NormalizeLatitude(double value) 
		{ 
			// Values past a pole reflect back: 95 becomes 85 and −100 becomes −80; longitude is
			// not shifted.
			if (value > 90) 
			{ 
				value = 180 - value; 
			} 
			else if (value < -90) 
			{ 
				value = -180 - value; 
			} 

			return value; 
		} 

		protected double NormalizeLongitude(double value) 
		{ 
			// 190 becomes −170, and −190 becomes 170.
			if (value > 180) 
			{ 
				value = value - 360; 
			} 
			else if (value < -180) 
			{ 
				value = value + 360; 
			} 

			return value; 
		} 

		/// <summary>
		/// Maps negative longitudes into the range 180 to 360, so −170 becomes 190.
		/// </summary>
		protected double DenormalizeLongitude(double value) 
		{ 
			if (value < 0) 
			{ 
				return value + 360; 
			} 
			else 
			{ 
				return value; 
			} 
		} 

		protected Point GetPoint(IGeoCoordinates coordinate) 
		{ 
			var latitude = coordinate.Latitude; 
			// When crossingAntimeridian is set, longitudes on both sides of the antimeridian map
			// to one continuous range before scaling.
			var longitude = crossingAntimeridian ? this.DenormalizeLongitude(coordinate.Longitude) : coordinate.Longitude; 
			return new Point(longitude / this.longitudeMeter, latitude / this.latitudeMeter); 
		} 

		private IGeoCoordinates RotatePoint(IGeoCoordinates point, double angle, IGeoCoordinates center) 
		{ 
			var p = new GeoCoordinates(0, 0); 
			// Offsets are converted to meters so the rotation works on a roughly square grid, then
			// converted back and wrapped.
			var latitudeDelta = (point.Latitude - center.Latitude) / this.latitudeMeter; 
			var longitudeDelta = (point.Longitude - center.Longitude) / this.longitudeMeter; 
			angle = GeoHelper.DegreeToRadian(angle); 
			var latitude = longitudeDelta * Math.Sin(angle) + latitudeDelta * Math.Cos(angle) + center.Latitude / this.latitudeMeter; 
			var longitude = longitudeDelta * Math.Cos(angle) - latitudeDelta * Math.Sin(angle) + center.Longitude / this.longitudeMeter; 
			p.Latitude = this.NormalizeLatitude(latitude * this.latitudeMeter); 
			p.Longitude = this.NormalizeLongitude(longitude * this.longitudeMeter); 
			return p; 
		} 
	} 
} 
