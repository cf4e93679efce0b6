/*
 * A single related link reduced to its href. DataContract has no Name here, so the contract name
 * is the class name.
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
	[DataContract]
	public class PlaceDetailsResultRelatedLink
	{

		#region Properties

		[DataMember(Name = "href")]
		public String Href
		{
			get;
			set;
		}

		#endregion

	}
}
