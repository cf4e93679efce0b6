/*
 * Holds the position, address and bounding box of a place. The constants give the index of each
 * coordinate inside the position and bbox arrays.
 */
using System;
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultLocation")]
	public class PlaceDetailsResultLocation
	{
		/// <summary>
		/// Position is read as [latitude, longitude].
		/// </summary>
		public const int Latitude = 0;

		public const int Longitude = 1;

		/// <summary>
		/// The bbox is read as [west, south, east, north], so bbox[3] is the northern edge.
		/// </summary>
		public const int West = 0;

		public const int South = 1;

		public const int East = 2;

		public const int North = 3;

		#region Properties

		[DataMember(Name = "lroId")]
		public String LroId
		{
			get;
			set;
		}

		[DataMember(Name = "position")]
		public Double[] Position
		{
			get;
			set;
		}

		[DataMember(Name = "address")]
		public PlaceDetailsResultAddress Address
		{
			get;
			set;
		}

		[DataMember(Name = "bbox")]
		public Double[] BoundingBox
		{
			get;
			set;
		}

		#endregion

	}
}
