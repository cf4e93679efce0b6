/*
 * Holds one extended attribute as a label, a text and a list of values, and copies them into an
 * ExtendedContentItem.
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
	using CydeNo.Services.Entities.Place;
	
	[DataContract(Name = "PlaceDetailsResultExtendedContent")]
	public class PlaceDetailsResultExtendedContent
	{

		#region Properties

		[DataMember(Name = "text")]
		public String Text
		{
			get;
			set;
		}

		[DataMember(Name = "label")]
		public String Label
		{
			get;
			set;
		}

		[DataMember(Name = "value")]
		public String[] Value
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Builds a new entity on each call, and null fields stay null.
		/// </summary>
		public ExtendedContentItem GetAsEntity()
		{
			return new ExtendedContentItem()
			{
				Label = Label,
				Text = Text,
				Value = Value
			};
		}
	}
}
