using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
	/// <summary>
	/// Contains position and altitude information.
	/// </summary>
	[DataContract]
	public class GeoCoordinate : MelsanorSubObject
	{
		/// <summary>
		/// Values are stored as given, with no rounding or range check. EmitDefaultValue false
		/// drops any value equal to 0.0, so a point on the equator has no latitude in the JSON and
		/// reads back as 0.
		/// </summary>
		private double _latitude;
		private double _longitude;
		private double _altitude;
		private string _shift;

		/// <summary>
		/// The latitude, in degrees, of the object rounded to 5 decimal places.
		/// </summary>
		/// <remarks>A value of +90 corresponds to the North Pole and A value of -90 corresponds to the South Pole.</remarks>
		[DataMember(EmitDefaultValue = false)]
		public double latitude
		{
			get
			{
				return _latitude;
			}
			set
			{
				// NaN never equals itself, so assigning NaN raises change events every time, even
				// when NaN is already stored.
				if (_latitude != value)
				{
					NotifyPropertyChanging("latitude");
					_latitude = value;
					NotifyPropertyChanged("latitude");
				}
			}
		}

		/// <summary>
		/// The longitude, in degrees, of the object rounded to 5 decimal places.
		/// </summary>
		/// <remarks>A value of +90 corresponds to the East and A value of -90 corresponds to the West.</remarks>
		[DataMember(EmitDefaultValue = false)]
		public double longitude
		{
			get
			{
				return _longitude;
			}
			set
			{
				if (_longitude != value)
				{
					NotifyPropertyChanging("longitude");
					_longitude = value;
					NotifyPropertyChanged("longitude");
				}
			}
		}

		/// <summary>
		/// The altitude, in meters, of the object.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public double altitude
		{
			get
			{
				return _altitude;
			}
			set
			{
				if (_altitude != value)
				{
					NotifyPropertyChanging("altitude");
					_altitude = value;
					NotifyPropertyChanged("altitude");
				}
			}
		}

		/// <summary>
		/// A structured data that represents how the spatial reference system coordinates (latitude/longitude) to national grids are shifted
		/// </summary>
		/// <remarks>If a national grid transformation is not performed, the shift property is not returned from the server.</remarks>
		[DataMember(EmitDefaultValue = false)]
		public string shift
		{
			get
			{
				return _shift;
			}
			set
			{
				// A null shift is omitted from JSON, matching a server response without it.
				if (_shift != value)
				{
					NotifyPropertyChanging("shift");
					_shift = value;
					NotifyPropertyChanged("shift");
				}
			}
		}
	}
}
