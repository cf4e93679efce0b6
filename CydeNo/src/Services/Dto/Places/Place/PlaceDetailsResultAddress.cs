/*
 * Holds the address part of a place location as deserialized from the service's JSON and converts
 * it into a OneWorld address.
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
	[DataContract(Name = "PlaceDetailsResultAddress")]
	public class PlaceDetailsResultAddress
	{

		#region Properties

		/// <summary>
		/// GetAsEntity does not carry this free-text form of the address over.
		/// </summary>
		[DataMember(Name = "text")]
		public String Text
		{
			get;
			set;
		}

		[DataMember(Name = "district")]
		public String District
		{
			get;
			set;
		}

		[DataMember(Name = "county")]
		public String County
		{
			get;
			set;
		}

		[DataMember(Name = "country")]
		public String Country
		{
			get;
			set;
		}

		[DataMember(Name = "countryCode")]
		public String CountryCode
		{
			get;
			set;
		}

		[DataMember(Name = "state")]
		public String State
		{
			get;
			set;
		}

		[DataMember(Name = "city")]
		public String City
		{
			get;
			set;
		}

		[DataMember(Name = "postalCode")]
		public String PostalCode
		{
			get;
			set;
		}

		[DataMember(Name = "street")]
		public String Street
		{
			get;
			set;
		}

		/// <summary>
		/// The JSON key house maps to HouseNumber.
		/// </summary>
		[DataMember(Name = "house")]
		public String HouseNumber
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Creates a new address on each call. Text and County are left unset, whereas the
		/// field-by-field copy in PlaceDetailsResult.GetAsEntity does include County.
		/// </summary>
		public CydeNo.OneWorld.Address GetAsEntity()
		{
			return new CydeNo.OneWorld.Address
				{
					CountryName = Country,
					CountryCode = CountryCode,
					District = District,
					State = State,
					City = City,
					PostalCode = PostalCode,
					Street = Street,
					HouseNumber = HouseNumber
				};
		}
	}
}
