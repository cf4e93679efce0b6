/*
 * Bundles the optional extended attributes of a place as they arrive in JSON. Opening hours and
 * annual closings use the time-content subtype, which adds a schedule and notes. Every other
 * attribute is plain label, text and value content. PlaceDetailsResult.GetAsEntity converts each
 * non-null attribute separately.
 */
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultExtended")]
	public class PlaceDetailsResultExtended
	{

		#region Properties

		[DataMember(Name = "ownerDescription")]
		public PlaceDetailsResultExtendedContent OwnerDescription
		{
			get;
			set;
		}

		[DataMember(Name = "payment")]
		public PlaceDetailsResultExtendedContent Payment
		{
			get;
			set;
		}

		/// <summary>
		/// Declared as the time subtype, so a GetAsEntity call made through this property resolves
		/// to the hiding version that returns ExtendedContentTimeItem.
		/// </summary>
		[DataMember(Name = "openingHours")]
		public PlaceDetailsResultExtendedTimeContent OpeningHours
		{
			get;
			set;
		}

		[DataMember(Name = "annualClosings")]
		public PlaceDetailsResultExtendedTimeContent AnnualClosings
		{
			get;
			set;
		}

		[DataMember(Name = "nearestLandmark")]
		public PlaceDetailsResultExtendedContent NearestLandmark
		{
			get;
			set;
		}

		[DataMember(Name = "languagesSpoken")]
		public PlaceDetailsResultExtendedContent LanguagesSpoken
		{
			get;
			set;
		}

		[DataMember(Name = "availableParking")]
		public PlaceDetailsResultExtendedContent AvailableParking
		{
			get;
			set;
		}

		[DataMember(Name = "smoking")]
		public PlaceDetailsResultExtendedContent Smoking
		{
			get;
			set;
		}

		[DataMember(Name = "disabledAccess")]
		public PlaceDetailsResultExtendedContent DisabledAccess
		{
			get;
			set;
		}
		#endregion

	}
}
