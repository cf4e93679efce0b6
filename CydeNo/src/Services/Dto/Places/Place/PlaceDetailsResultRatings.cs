/*
 * Carries the average rating and the number of ratings of a place and copies both into a Ratings
 * entity.
 */
using System;
using System.Linq;
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultRatings")]
	public class PlaceDetailsResultRatings
	{

		#region Properties

		[DataMember(Name = "average")]
		public Double Average
		{
			get;
			set;
		}

		/// <summary>
		/// Both members are value types, so a missing average or count is left at 0.
		/// </summary>
		[DataMember(Name = "count")]
		public Int32 Count
		{
			get;
			set;
		}

		#endregion

		public Ratings GetAsEntity()
		{
			return new Ratings
			{
				Average = this.Average,
				Count = this.Count
			};
		}
	}
}
