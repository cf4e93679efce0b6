namespace CydeNo.UIComponents.Routes
{
	using CydeNo.Extensions;
	using CydeNo.OneWorld;
	using CydeNo.Services.Entities.Place;
	using CydeNo.UIComponents.Helper;
	using CydeNo.UIComponents.Routes.RouteEngines.NMAA;
	using System;
	using System.ComponentModel;
	using System.Device.Location;
	using System.Runtime.Serialization;
	using HereSearchResult = CydeNo.Services.Entities.Place.SearchResult;
	using System.Windows.Media;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Class RouteFlagData implements the data behind the <see cref="RouteFlagBubble"/>.
	/// </summary>
#pragma warning disable 0612, 618
	[CydeNo.OneWorld.InfoBubbleType(typeof(CydeNo.UIComponents.Routes.RouteFlagBubble))]
	[KnownType(typeof(ManeuverMarker))]
	[KnownType(typeof(TransitMarkerData))]
	[DataContract(Name = "RouteFlagData")]
	public class RouteFlagData : PositionInfoBubbleData
	{
		/// <summary>
		/// Defines the width of a flag
		/// </summary>
		internal const double FlagWidth = 110;

		/// <summary>
		/// Defines the height of a flag
		/// </summary>
		internal const double FlagHeight = 108;

		/// <summary>
		/// Defines the width of a flag shadow
		/// </summary>
		internal const double FlagShadowWidth = 29;

		/// <summary>
		/// Defines the height of a flag shadow
		/// </summary>
		internal const double FlagShadowHeight = 15;

		/// <summary>
		/// Defines the flag width.
		/// </summary>
		internal const double IconFlagWidth = 93;

		/// <summary>
		/// Defines the flag height.
		/// </summary>
		internal const double IconFlagHeight = 101;

		/// <summary>
		/// Defines the arrow right offset.
		/// </summary>
		internal const double IconArrowRightOffset = 2;

		/// <summary>
		/// Defines the arrow bottom offset.
		/// </summary>
		internal const double IconArrowBottomOffset = 2;

		/// <summary>
		/// Flag for maneuvers not having a proper icon
		/// </summary>
		private const string ManeuverFlag = "/CydeNo;component/Images/Routing/maneuver_map.png";

		/// <summary>
		/// Contains the flag type.
		/// </summary>
		private FlagType type;

		/// <summary>
		/// Contains the route manuever.
		/// </summary>
		private ManagedManeuver maneuver;

		/// <summary>
		/// Contains the next route maneuver.
		/// </summary>
		private ManagedManeuver nextManeuver;

		/// <summary>
		/// Contains the search result.
		/// </summary>
		private HereSearchResult result;

		/// <summary>
		/// Tells whether a failed address lookup has been repeated.
		/// </summary>
		private bool revGeoLookupRepeated;

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteFlagData"/> class.
		/// </summary>
		/// <param name="settings">Map settings.</param>
		public RouteFlagData(IMapSettings settings)
			: base(settings)
		{
			// all pins are described originally by combined drawings of 110px x 108px in WXGA (768 x 1280)
			Size size = new Size(RouteFlagData.FlagWidth, RouteFlagData.FlagHeight);
			// Placeholder image with a centred origin; the search-result constructor replaces it.
			this.MarkerImage = new MarkerImage
			{
				ImageData = new RasterImageData(ScreenHelper.WxgaToWvga(size)),
				RenderTransformOrigin = new Point(0.5, 0.5)
			};
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteFlagData"/> class.
		/// </summary>
		/// <param name="maneuver">The route maneuver.</param>
		/// <param name="settings">Map settings.</param>
		public RouteFlagData(ManagedManeuver maneuver, IMapSettings settings)
			: this(settings)
		{
			// Set through the property so that Location follows the maneuver and the texts are
			// rebuilt.
			this.Maneuver = maneuver;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteFlagData"/> class.
		/// </summary>
		/// <param name="dataProvider">The flag image data.</param>
		/// <param name="result">The search result.</param>
		/// <param name="settings">Map settings.</param>
		public RouteFlagData(IImageDataProvider dataProvider, HereSearchResult result, IMapSettings settings)
			: this(settings)
		{
			Size size = new Size(RouteFlagData.FlagWidth, RouteFlagData.FlagHeight);

			RasterImageData imageData = new RasterImageData(ScreenHelper.WxgaToWvga(size));
			// The image data loads asynchronously, so the flag can render empty until it arrives.
			imageData.SetDataAsync(dataProvider);
			// The origin sits on the centre of the shadow: x = ceil(29/2)/110 = 15/110 ≈ 0.136,
			// and y = 1 - ceil(15/2)/108 = 1 - 8/108 ≈ 0.926.
			this.MarkerImage = new MarkerImage
			{
				ImageData = imageData,
				RenderTransformOrigin = new Point((Math.Ceiling(RouteFlagData.FlagShadowWidth / 2d)) / RouteFlagData.FlagWidth, 1.0 - (Math.Ceiling(RouteFlagData.FlagShadowHeight / 2d)) / RouteFlagData.FlagHeight)
			};
			
			// Set last so that Location and Title come from the result. The setter does not call
			// SetDirectionsInformation.
			this.SearchResult = result;
		}

		/// <summary>
		/// Defines the flag type
		/// </summary>
		public enum FlagType
		{
			/// <summary>
			/// A flag located in between the start point and the end point of a route
			/// </summary>
			Flag,

			/// <summary>
			/// The flag for a route start point
			/// </summary>
			Start,

			/// <summary>
			/// The flag for a route end point
			/// </summary>
			End
		}

		/// <summary>
		/// Gets or sets the flag type
		/// </summary>
		[DataMember(Name = "Type")]
		public FlagType Type
		{
			get
			{
				return this.type;
			}

			set
			{
				// The texts are rebuilt, and a Start/End reverse lookup may start, only when the
				// type actually changes.
				if (this.type != value)
				{
					this.type = value;
					this.SetDirectionsInformation();
				}
			}
		}

		/// <summary>
		/// Gets or sets the maneuver
		/// </summary>
		[DataMember(Name = "Maneuver", EmitDefaultValue = false)]
		public ManagedManeuver Maneuver
		{
			get
			{
				return this.maneuver;
			}

			set
			{
				if (this.maneuver != value)
				{
					// A null maneuver keeps Location. An existing Location is kept only while a
					// SearchResult is also set; otherwise the maneuver's coordinates replace it.
					this.maneuver = value;

					// in case there is searchResult provided already, we should not adjust its location
					this.Location = value == null ? this.Location : (((this.Location != null) && this.SearchResult != null) ? this.Location : value.GeoCoordinates);
					// Start/End descriptions combine both maneuvers, so both setters rebuild the
					// texts.
					this.SetDirectionsInformation();
				}
			}
		}

		/// <summary>
		/// Gets or sets the next maneuver
		/// </summary>
		[DataMember(Name = "NextManeuver", EmitDefaultValue = false)]
		public ManagedManeuver NextManeuver
		{
			get 
			{
				return this.nextManeuver;
			}
			
			set
			{
				if (this.nextManeuver == value)
				{
					return;
				}

				this.nextManeuver = value;
				this.SetDirectionsInformation();
			}
		}

		/// <summary>
		/// Gets or sets the search result of the flag
		/// </summary>
		[DataMember(Name = "SearchResult", EmitDefaultValue = false)]
		public HereSearchResult SearchResult
		{
			get 
			{
				return this.result;
			}
			
			set 
			{
				// There is no equality check and no SetDirectionsInformation call here: only
				// Location and Title change. A null result keeps the current Location.
				this.result = value;
				this.Location = value == null ? this.Location : value.Location;
				this.Title = DirectionsHelper.GetDirectionsPlaceTitle(value);
			}
		}

		/// <summary>
		/// Creates a route icon flag using the passed in Uri as the icon content.
		/// </summary>
		/// <param name="badgeIcon">The route icon badge.</param>
		/// <returns>An instance of <see cref="MarkerImage"/> containing route icon.</returns>
		public static MarkerImage CreateRouteIconFlag(Uri badgeIcon)
		{
			// A null badge yields null instead of an image, so callers must handle it.
			if (badgeIcon == null)
			{
				return null;
			}

			// The badge is layered over the flag at offset 12,10 and drawn 52x52.
			Grid container = new Grid();

			Image flagIcon = new Image
			{
				Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(ManeuverFlag, UriKind.RelativeOrAbsolute))
			};

			Image badge = new Image
			{
				Source = new System.Windows.Media.Imaging.BitmapImage(badgeIcon),
				Margin = new Thickness(12, 10, 0, 0),
				Width = 52,
				Height = 52,
				Stretch = Stretch.Uniform
			};

			container.Children.Add(flagIcon);
			container.Children.Add(badge);

			MarkerImage image = new MarkerImage();

			// all pins are described originally by combined drawings of 93px x 101px in WXGA (768 x 1280)
			Size size = new Size(RouteFlagData.IconFlagWidth, RouteFlagData.IconFlagHeight);
			size = ScreenHelper.WxgaToWvga(size);

			// Created a RasterImageData object using the size converted to WVGA
			RasterImageData data = new RasterImageData(size);
			// The container is rendered to bytes at once; it is never added to the visual tree.
			data.SetData(MediaManipulationHelper.ToBitmapBytes(container));
			image.ImageData = data;
			// The origin is the arrow tip near the bottom-right corner: (93-2)/93 ≈ 0.978 and
			// (101-2)/101 ≈ 0.980.
			image.RenderTransformOrigin = new Point((IconFlagWidth - IconArrowRightOffset) / IconFlagWidth, (IconFlagHeight - IconArrowBottomOffset) / IconFlagHeight);

			return image;
		}

		/// <summary>
		/// Sets the directions information
		/// </summary>
		protected virtual void SetDirectionsInformation()
		{
			string maneuverAction;
			switch (this.Type)
			{
				case FlagType.Start:
				case FlagType.End:
					this.Title = DirectionsHelper.GetDirectionsPlaceTitle(this.SearchResult);
					// A lookup starts only when there is no title and a known location. Each call
					// creates a new service, so repeated Type or Maneuver changes can start
					// several lookups.
					if (string.IsNullOrEmpty(this.Title) && this.Location != null && this.Location != GeoCoordinate.Unknown)
					{
						// do reverse geocoding to get address
						var revGeoCoderService = new RevGeoCoderService();
						revGeoCoderService.LookupResultReady += this.OnRevGeoLookupResultReady;
						revGeoCoderService.GetReverseLookup(this.Location);
					}

					// ?? keeps the previous description when the helper returns null.
					this.Description = DirectionsHelper.GetManeuverAction(
						new UIManeuver 
						{ 
							CurrentManeuver = this.Maneuver,
							NextManeuver = this.NextManeuver,
							DestinationCoordinates = this.SearchResult == null || this.SearchResult.Location.IsUnknown ? null : this.SearchResult.Location
						}) ?? this.Description;      
			        break;

				case FlagType.Flag:
					maneuverAction = this.Maneuver == null ? string.Empty : NMAAHelper.GetManeuverText(this.Maneuver);
					// With no maneuver the title becomes null, not empty.
					this.Title = this.Maneuver == null ? null : this.Maneuver.NextRoadName;
					this.Description = i18n.AppResources.ResourceManager.GetString(maneuverAction, i18n.AppResources.Culture);
                    break;

				default:
					return;
			}
		}

		private void OnRevGeoLookupResultReady(object sender, RevGeoEntityEventArgs e)
		{
			var service = sender as RevGeoCoderService;
			if (service != null)
			{
				// The handler is detached on success or once a failed lookup has been repeated;
				// a failed lookup is repeated once.
				if (e.Error == null || this.revGeoLookupRepeated)
				{
					// OK
					service.LookupResultReady -= this.OnRevGeoLookupResultReady;
				}
				else
				{
					this.revGeoLookupRepeated = true;
					service.GetReverseLookup(e.StartLocation);
				}
			}

			// The address is written into the shared SearchResult object. A flag without a
			// SearchResult ignores the lookup result.
			if (e.RevGeoEntity != null && this.SearchResult != null)
			{
				this.SearchResult.Address = e.RevGeoEntity.Address;
				this.Title = DirectionsHelper.GetDirectionsPlaceTitle(this.SearchResult);
			}
		}
	}
#pragma warning restore 0612, 618

	/// <summary>
	/// Class ManeuverMarker implements the marker data of a single route maneuver.
	/// </summary>
	[DataContract(Name = "ManeuverMarker")]
	[CydeNo.OneWorld.InfoBubbleType(typeof(PlaceBubble))]
	internal class ManeuverMarker : RouteFlagData
	{
		/// <summary>
		/// An URI of the maneuver marker
		/// </summary>
		public const string ManeuverIcon = "/CydeNo;component/Images/Routing/maneuver_marker.png";

		/// <summary>
		/// Initializes a new instance of the <see cref="ManeuverMarker"/> class.
		/// </summary>
		/// <param name="maneuver">The route maneuver.</param>
		/// <param name="settings">Map settings.</param>
		public ManeuverMarker(ManagedManeuver maneuver, EnablerSettings settings)
			: base(settings)
		{
			UpdatableBuffer buffer = new UpdatableBuffer(new Uri(ManeuverIcon, UriKind.RelativeOrAbsolute));
			this.MarkerImage = new MarkerImage
			{
				RenderTransformOrigin = new Point(0.5, 0.5),
			};

			// these pins are described originally by drawings of 54px x 54px in WXGA (768 x 1280)
			Size size = new Size(54, 54);

			// Created a RasterImageData object using the size converted to WVGA
			RasterImageData data = new RasterImageData(ScreenHelper.WxgaToWvga(size));

			// The icon bytes are read synchronously from the buffer, unlike the asynchronous
			// search-result image.
			data.SetData(buffer.Data);
			this.MarkerImage.ImageData = data;

			this.ZIndex = 100; // overlap above default text displayed on map
			// Set last, after the image, so that this override fills in the texts through the
			// Maneuver setter.
			this.Maneuver = maneuver;
		}

		/// <summary>
		/// Gets a value indicating whether the marker is tiltable
		/// </summary>
		public override bool IsTiltable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Sets the directions information
		/// </summary>
		protected override void SetDirectionsInformation()
		{
			// A missing maneuver gives empty strings here, whereas the base Flag case sets Title
			// to null.
			if (this.Maneuver == null)
			{
				this.Title = string.Empty;
	            this.Description = string.Empty;
			}
	        else
			{
				string maneuverAction = NMAAHelper.GetManeuverText(this.Maneuver);
				this.Title = DirectionsHelper.GetManeuverStreetDirections(this.Maneuver);
				this.Description = i18n.AppResources.ResourceManager.GetString(maneuverAction, i18n.AppResources.Culture);
			}
		}
	}
}
