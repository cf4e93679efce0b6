/*
 * Carries one alternative name of a place together with its language.
 * PlaceDetailsResult.GetAsEntity keys its name map by Language, skips a null Language and keeps
 * only the first name per language.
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
	[DataContract(Name = "PlaceDetailsResultAlternativeNames")]
	public class PlaceDetailsResultAlternativeNames
	{

		#region Properties

		[DataMember(Name = "name")]
		public String Name
		{
			get;
			set;
		}

		[DataMember(Name = "language")]
		public String Language
		{
			get;
			set;
		}

		#endregion

	}
}
