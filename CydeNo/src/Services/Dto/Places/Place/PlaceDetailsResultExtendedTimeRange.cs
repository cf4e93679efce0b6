/*
 * Describes one schedule entry of a time attribute: a day with from and to times. All three stay
 * the strings the service sends and are copied unchanged into ExtendedContentTimeRange.
 */
using System;
using System.Linq;
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultExtendedTimeRange")]
	public class PlaceDetailsResultExtendedTimeRange
	{

		#region Properties

		[DataMember(Name = "from")]
		public String From
		{
			get;
			set;
		}

		[DataMember(Name = "to")]
		public String To
		{
			get;
			set;
		}

		[DataMember(Name = "day")]
		public String Day
		{
			get;
			set;
		}

		#endregion

	}
}
