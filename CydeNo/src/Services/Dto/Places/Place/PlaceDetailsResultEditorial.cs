/*
 * Represents one editorial text about a place and turns it into an EditorialContent entity.
 * GetAsEntity creates the entity and ApplyValues fills it, converting the supplier and the via
 * link only when they are present.
 */
using System;
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResultEditorial")]
	public class PlaceDetailsResultEditorial
	{

		#region Properties

		[DataMember(Name = "description")]
		public String Description
		{
			get;
			set;
		}

		[DataMember(Name = "attribution")]
		public String Attribution
		{
			get;
			set;
		}

		[DataMember(Name = "supplier")]
		public PlaceResultLinkSupplier Supplier
		{
			get;
			set;
		}

		[DataMember(Name = "via")]
		public PlaceResultLink Via
		{
			get;
			set;
		}

		#endregion

		public EditorialContent GetAsEntity()
		{
			var content = new EditorialContent();
			this.ApplyValues(content);
			return content;
		}

		/// <summary>
		/// Writes into the given content instead of returning a new one. Supplier and Via keep
		/// whatever the content already held when this DTO lacks them.
		/// </summary>
		protected void ApplyValues(EditorialContent content)
		{
			content.Attribution = this.Attribution;
			content.Description = this.Description;
			
			if (this.Supplier != null)
			{
				content.Supplier = this.Supplier.GetAsEntity();
			}
			
			if (this.Via != null)
			{
				// Only the Href and Type of the via link are carried over.
				content.Via = new Link
				{
					Href = this.Via.Href,
					Type = this.Via.Type
				};
			}
		}
	}
}
