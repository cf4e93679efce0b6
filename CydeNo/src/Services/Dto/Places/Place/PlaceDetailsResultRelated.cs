/*
 * Holds links to related content. Only the recommended link is modelled, and
 * PlaceDetailsResult.GetAsEntity keeps just its href.
 */
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultRelated")]
	public class PlaceDetailsResultRelated
	{

		#region Properties

		[DataMember(Name = "recommended")]
		public PlaceDetailsResultRelatedLink Recommended
		{
			get;
			set;
		}

		#endregion

	}
}
