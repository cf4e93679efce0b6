/*
 * Describes one place image from the media section. PlaceDetailsResult.GetAsEntity maps it to
 * ImageContent and converts the supplier and dimensions when they are present.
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
	[DataContract(Name = "PlaceDetailsResultImage")]
	public class PlaceDetailsResultImage
	{

		#region Properties

		/// <summary>
		/// Read from the JSON key src. It also serves as both the thumbnail and the fullscreen URL
		/// when Dimensions is missing.
		/// </summary>
		[DataMember(Name = "src")]
		public String Href
		{
			get;
			set;
		}

		[DataMember(Name = "attribution")]
		public String Attribution
		{
			get;
			set;
		}

		[DataMember(Name = "supplier")]
		public PlaceResultLinkSupplier Supplier
		{
			get;
			set;
		}

		[DataMember(Name = "dimensions")]
		public PlaceResultImageDimensions Dimensions
		{
			get;
			set;
		}

		[DataMember(Name = "id")]
		public String Id
		{
			get;
			set;
		}

		#endregion

	}
}
