/*
 * Wraps one contact value. PlaceDetailsResult.GetAsEntity flattens arrays of these into plain
 * strings by reading Value.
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
	[DataContract(Name = "PlaceDetailsResultContactDetails")]
	public class PlaceDetailsResultContactDetails
	{

		#region Properties

		[DataMember(Name = "value")]
		public String Value
		{
			get;
			set;
		}

		#endregion

	}
}
