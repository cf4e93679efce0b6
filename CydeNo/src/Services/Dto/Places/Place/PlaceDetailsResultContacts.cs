/*
 * Groups a place's contact lists by kind, each an array of single-value entries from the JSON.
 * PlaceDetailsResult.GetAsEntity turns each present list into a string array and skips null
 * entries.
 */
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultContacts")]
	public class PlaceDetailsResultContacts
	{

		#region Properties

		[DataMember(Name = "phone")]
		public PlaceDetailsResultContactDetails[] Phone
		{
			get;
			set;
		}

		[DataMember(Name = "fax")]
		public PlaceDetailsResultContactDetails[] Fax
		{
			get;
			set;
		}

		[DataMember(Name = "website")]
		public PlaceDetailsResultContactDetails[] Website
		{
			get;
			set;
		}

		[DataMember(Name = "email")]
		public PlaceDetailsResultContactDetails[] Email
		{
			get;
			set;
		}

		#endregion

	}
}
