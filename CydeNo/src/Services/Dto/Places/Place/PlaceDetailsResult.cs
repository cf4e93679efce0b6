/*
 * Maps the deserialized place-details response onto an AdPlace entity. The DataContract properties
 * receive the raw JSON fields. GetAsEntity then copies the scalars directly and converts each
 * nested part only when it is present, using the GetAsEntity methods of the nested DTO types for
 * categories, ratings, extended content, editorials and reviews. An absent section leaves the
 * matching entity members unset, but an unreadable position makes the whole conversion return
 * null. CreateDefaultDimensions supplies image sizes when the service sends none.
 */
using System.Linq;
using CydeNo.Services.Entities.Place;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net.Browser;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;

namespace CydeNo.Services.Dto.Places.Place
{
	[DataContract(Name = "PlaceDetailsResult")]
	public class PlaceDetailsResult
	{

		#region Properties

		/// <summary>
		/// The JSON key placeId becomes Id; here and below the DataMember names, not the property
		/// names, must match the service's field names.
		/// </summary>
		[DataMember(Name = "placeId")]
		public String Id
		{
			get;
			set;
		}

		[DataMember(Name = "name")]
		public String Title
		{
			get;
			set;
		}

		[DataMember(Name = "alternativeNames")]
		public PlaceDetailsResultAlternativeNames[] AlternativeNames
		{
			get;
			set;
		}

		[DataMember(Name = "location")]
		public PlaceDetailsResultLocation Location
		{
			get;
			set;
		}

		[DataMember(Name = "categories")]
		public PlaceResultCategory[] Categories
		{
			get;
			set;
		}

		[DataMember(Name = "icon")]
		public String Icon
		{
			get;
			set;
		}

		[DataMember(Name = "contacts")]
		public PlaceDetailsResultContacts Contacts
		{
			get;
			set;
		}

		[DataMember(Name = "verifiedByOwner")]
		public bool VerifiedByOwner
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

		[DataMember(Name = "ratings")]
		public PlaceDetailsResultRatings Ratings
		{
			get;
			set;
		}

		[DataMember(Name = "extended")]
		public PlaceDetailsResultExtended Extended
		{
			get;
			set;
		}

		[DataMember(Name = "media")]
		public PlaceDetailsResultMedia Media
		{
			get;
			set;
		}

		[DataMember(Name = "related")]
		public PlaceDetailsResultRelated Related
		{
			get;
			set;
		}

		/// <summary>
		/// The view URL becomes the entity's ShareLink.
		/// </summary>
		[DataMember(Name = "view")]
		public String View
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Builds a new AdPlace on each call. It returns null only when the position cannot be
		/// read; otherwise every member whose section is absent stays at its default.
		/// </summary>
		public AdPlace GetAsEntity()
		{
			// A null Title stays null, and any other title loses leading and trailing whitespace,
			// so " Cafe " becomes "Cafe".
			var result = new AdPlace()
			{
				Id = this.Id,
				IconBaseUrl = this.Icon,
				VerifiedByOwner = this.VerifiedByOwner,
				Attribution = this.Attribution,
				ShareLink = this.View,
				Title = Title == null ? Title : this.Title.Trim()
			};

			if (this.Supplier != null)
			{
				result.Supplier = new SupplierLink()
				{
					Icon = new PlacesIconInfo(this.Supplier.Icon).BuildIconInfo(),
					BigIcon = this.Supplier.Icon,
					SmallIcon = this.Supplier.Icon,
					Href = this.Supplier.Href,
					Title = this.Supplier.Title,
					Type = this.Supplier.Type
				};
			}

			if (this.Location != null)
			{
				var location = this.Location;

				// Position index 0 is latitude and index 1 is longitude. A null or too-short array
				// throws while indexing, and GeoCoordinate rejects latitudes outside -90..90 and
				// longitudes outside -180..180. Any of these ends the conversion with null rather
				// than a place without coordinates.
				try
				{                
					result.Location = new GeoCoordinate()
					{
						Latitude = location.Position[PlaceDetailsResultLocation.Latitude],
						Longitude = location.Position[PlaceDetailsResultLocation.Longitude]
					};
				}
				catch (Exception)
				{
					//Tried to prevent a crash with an invalid position coordinate
					return null;
				}

				

				// The address is copied field by field here, including County, which
				// PlaceDetailsResultAddress.GetAsEntity does not set.
				if (this.Location.Address != null)
				{
					var address = this.Location.Address;

					result.Address = new CydeNo.OneWorld.Address()
					{
						CountryCode = address.CountryCode,
						District = address.District,
						State = address.State,
						City = address.City,
						CountryName = address.Country,
						County = address.County,
						PostalCode = address.PostalCode,
						Street = address.Street,
						HouseNumber = address.HouseNumber
					};
				}

				// The constants read bbox as west, south, east, north, while
				// CreateBoundingRectangle takes north, west, south, east. For example, [13.3,
				// 52.5, 13.5, 52.6] passes 52.6, 13.3, 52.5, 13.5. This block is outside the try,
				// so an array shorter than four elements throws out of the method.
				if (this.Location.BoundingBox != null)
				{
					result.BoundingBox = Helper.CreateBoundingRectangle(
						this.Location.BoundingBox[PlaceDetailsResultLocation.North],
						this.Location.BoundingBox[PlaceDetailsResultLocation.West],
						this.Location.BoundingBox[PlaceDetailsResultLocation.South],
						this.Location.BoundingBox[PlaceDetailsResultLocation.East]);
				}
			}

			// Each category converts through its own GetAsEntity, and the array keeps its order.
			if (this.Categories != null)
			{
				result.Categories = this.Categories.Select((PlaceResultCategory category) => category.GetAsEntity()).ToArray();
			}

			if (this.Ratings != null)
			{
				result.Ratings = this.Ratings.GetAsEntity();
			}

			// Builds a language-to-name map. Where is lazy, so ContainsKey sees the names added
			// earlier in the same loop. The first name per language wins, null languages are
			// dropped, and Add never meets a duplicate key. For example, (en, A), (en, B), (null,
			// C) gives { en: A }.
			if (this.AlternativeNames != null)
			{
				result.AlternativeNames = new Dictionary<String, String>();
				foreach (var item in this.AlternativeNames.Where((PlaceDetailsResultAlternativeNames item) => item.Language != null && !result.AlternativeNames.ContainsKey(item.Language)))
				{
					result.AlternativeNames.Add(item.Language, item.Name);
				}
			}

			// Each contact list drops null entries but keeps entries whose Value is null. An
			// absent list leaves the entity member unset rather than empty.
			if (this.Contacts != null)
			{
				if (this.Contacts.Phone != null)
				{
					result.Phone = this.Contacts.Phone
						.Where((phone) => phone != null)
						.Select((phone) => phone.Value)
						.ToArray();
				}

				if (this.Contacts.Fax != null)
				{
					result.Fax = this.Contacts.Fax
						.Where((fax) => fax != null)
						.Select((fax) => fax.Value)
						.ToArray();
				}

				if (this.Contacts.Website != null)
				{
					result.Website = this.Contacts.Website
						.Where((website) => website != null)
						.Select((website) => website.Value)
						.ToArray();
				}

				if (this.Contacts.Email != null)
				{
					result.Email = this.Contacts.Email
						.Where((email) => email != null)
						.Select((email) => email.Value)
						.ToArray();
				}
			}

			if (this.Supplier != null)
			{
				if (this.Supplier != null)
				{
					result.Supplier = this.Supplier.GetAsEntity();
				}
			}

			// Every extended attribute is optional and converted on its own. OpeningHours and
			// AnnualClosings are time content, so their GetAsEntity is the hiding version that
			// also carries schedule and notes.
			if (this.Extended != null)
			{
				if (this.Extended.AvailableParking != null)
				{
					result.AvailableParking = this.Extended.AvailableParking.GetAsEntity();
				}

				if (this.Extended.DisabledAccess != null)
				{
					result.DisabledAccess = this.Extended.DisabledAccess.GetAsEntity();
				}

				if (this.Extended.LanguagesSpoken != null)
				{
					result.LanguagesSpoken = this.Extended.LanguagesSpoken.GetAsEntity();
				}

				if (this.Extended.NearestLandmark != null)
				{
					result.NearestLandmark = this.Extended.NearestLandmark.GetAsEntity();
				}

				if (this.Extended.OwnerDescription != null)
				{
					result.OwnerDescription = this.Extended.OwnerDescription.GetAsEntity();
				}

				if (this.Extended.Payment != null)
				{
					result.Payment = this.Extended.Payment.GetAsEntity();
				}

				if (this.Extended.Smoking != null)
				{
					result.Smoking = this.Extended.Smoking.GetAsEntity();
				}

				if (this.Extended.AnnualClosings != null)
				{
					result.AnnualClosings = this.Extended.AnnualClosings.GetAsEntity();
				}

				if (this.Extended.OpeningHours != null)
				{
					result.OpeningHours = this.Extended.OpeningHours.GetAsEntity();
				}
			}

			// Images and reviews copy the paging fields including Create, while editorials copy
			// only Offset, Total and Next. Null items are skipped, and a null Items array leaves
			// the collection's Items unset.
			if (this.Media != null)
			{
				if (this.Media.Images != null)
				{
					var images = this.Media.Images;
					result.Images = new PaginableCollection<ImageContent>()
					{
						Offset = images.Offset,
						Total = images.Total,
						Next = images.Next,
						Create = images.Create
					};

					if (images.Items != null)
					{
						// When an image has no dimensions, CreateDefaultDimensions reuses its
						// source URL for both sizes.
						result.Images.Items = images.Items
							.Where((PlaceDetailsResultImage item) => item != null)
							.Select((PlaceDetailsResultImage item) => new ImageContent()
							{
								Attribution = item.Attribution,
								Href = item.Href,
								Supplier = item.Supplier != null ? item.Supplier.GetAsEntity() : null,
								Dimensions = item.Dimensions != null ? item.Dimensions.GetAsEntity() : CreateDefaultDimensions(item),
								Id = item.Id
							})
							.ToArray();
					}
				}

				if (this.Media.Editorials != null)
				{
					var editorials = this.Media.Editorials;
					result.Editorials = new PaginableCollection<EditorialContent>()
					{
						Offset = editorials.Offset,
						Total = editorials.Total,
						Next = editorials.Next
					};

					if (editorials.Items != null)
					{
						result.Editorials.Items = editorials.Items
							.Where((PlaceDetailsResultEditorial item) => item != null)
							.Select((item) => item.GetAsEntity())
							.ToArray();
					}
				}

				if (this.Media.Reviews != null)
				{
					var reviews = this.Media.Reviews;
					result.Reviews = new PaginableCollection<ReviewContent>()
					{
						Offset = reviews.Offset,
						Total = reviews.Total,
						Next = reviews.Next,
						Create = reviews.Create
					};

					if (reviews.Items != null)
					{
						result.Reviews.Items = reviews.Items
							.Where((PlaceDetailsResultReview item) => item != null)
							.Select((item) => item.GetAsEntity())
							.ToArray();
					}
				}
			}

			// Only the href of the recommended link is kept. Related without Recommended leaves
			// Recommended unset.
			if (this.Related != null && this.Related.Recommended != null)
			{
				result.Recommended = this.Related.Recommended.Href;
			}

			return result;
		}

		/// <summary>
		/// Uses the image's own src for both Thumbnail and Fullscreen. It returns null when the
		/// image or its src is null or empty, and the ImageContent then has no dimensions.
		/// </summary>
		private ImageDimensions CreateDefaultDimensions(PlaceDetailsResultImage image)
		{
			if (image != null && !String.IsNullOrEmpty(image.Href))
			{
				var dimensions = new ImageDimensions()
				{
					Thumbnail = image.Href,
					Fullscreen = image.Href
				};
				return dimensions;
			}
			else
			{
				return null;
			}
		}
	}
}
