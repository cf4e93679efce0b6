/*
 * Extends extended content with a schedule of time ranges and notes, and produces an
 * ExtendedContentTimeItem.
 */
using System;
using System.Collections.Generic;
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
	[DataContract(Name = "PlaceDetailsResultExtendedTimeContent")]
	public class PlaceDetailsResultExtendedTimeContent : PlaceDetailsResultExtendedContent
	{

		#region Properties

		[DataMember(Name = "schedule")]
		public PlaceDetailsResultExtendedTimeRange[] Schedule
		{
			get;
			set;
		}

		[DataMember(Name = "notes")]
		public String Notes
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Hides the base GetAsEntity with new instead of overriding it, so the result depends on
		/// the static type of the reference. Called through a PlaceDetailsResultExtendedContent
		/// reference, the base method runs and Schedule and Notes are lost.
		/// </summary>
		public new ExtendedContentTimeItem GetAsEntity()
		{
			var entity = new ExtendedContentTimeItem
			{
				Label = Label,
				Text = Text,
				Value = Value,
				Notes = Notes
			};

			if (Schedule != null)
			{
				// Each time range becomes an ExtendedContentTimeRange with Day, From and To copied
				// as strings. A null Schedule leaves the entity's Schedule unset.
				entity.Schedule = (Schedule as IEnumerable<PlaceDetailsResultExtendedTimeRange>).Select(
					(item) => new ExtendedContentTimeRange
					{
						Day = item.Day,
						From = item.From,
						To = item.To
					}).ToArray();
			}

			return entity;
		}
	}
}
