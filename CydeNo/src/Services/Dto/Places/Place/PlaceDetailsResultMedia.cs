/*
 * Groups the paged image, editorial and review collections of a place. Each keeps the service's
 * paging fields alongside its items, and PlaceDetailsResult.GetAsEntity copies them into
 * PaginableCollection entities.
 */
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultMedia")]
	public class PlaceDetailsResultMedia
	{

		#region Properties

		[DataMember(Name = "images")]
		public PlaceResultPaginableCollection<PlaceDetailsResultImage> Images
		{
			get;
			set;
		}

		[DataMember(Name = "editorials")]
		public PlaceResultPaginableCollection<PlaceDetailsResultEditorial> Editorials
		{
			get;
			set;
		}

		[DataMember(Name = "reviews")]
		public PlaceResultPaginableCollection<PlaceDetailsResultReview> Reviews
		{
			get;
			set;
		}

		#endregion

	}
}
