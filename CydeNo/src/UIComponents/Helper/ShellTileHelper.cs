/*
 * Creates, finds and cleans up pinned start-screen tiles for places, directions and explore
 * results. Lookups match tiles by searching the text of each tile's navigation URI for fragments
 * such as placeId=, storagekey=, categoryId= and startAr=. Creation renders images with
 * CreateTileImage or takes ready-made icon bytes, saves them through Storage under names derived
 * from an id, and passes the returned URIs to ShellTile.Create. CleanupTiles rebuilds those same
 * file names from every active tile's URI, so naming in the create methods and in the cleanup loop
 * must stay in step.
 */
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using CydeNo.Navigation.Mapper;

namespace CydeNo.UIComponents.Helper
{
	/// <summary>
	/// Contains common behaviour regarding tiles.
	/// </summary>
	public class ShellTileHelper
	{
		internal static readonly Size SmallTileSize = new Size(159, 159);
		internal static readonly Size MediumTileSize = new Size(336, 336);
		/// <summary>
		/// Wide tiles are two medium widths plus a 19-pixel gap: 336 * 2 + 19 = 691 by 336.
		/// </summary>
		internal static readonly Size WideTileSize = new Size(MediumTileSize.Width * 2 + 19, MediumTileSize.Height);

		/// <summary>
		/// Opaque colour used as the iconic tile background and as the single pixel of the shared
		/// back image.
		/// </summary>
		private static readonly Color HereThemeColor = Color.FromArgb(255, 0x12, 0x41, 0x91);

		internal const string TileIdentifierQueryKey = "tileidentifier";
		/// <summary>
		/// Prefixed to ids for LiveSight tile image files so they don't share names with iconic
		/// tile files for the same category or explore id.
		/// </summary>
		internal const string LiveSightTileMarker = "livesight-";

		internal const double MediumTileIconHeight = 108;
		internal const double MediumTileDimension = 336;
		internal const double DirectionsTileIconHeight = 100;
		internal const double DirectionsTileIconWidth = 96;
		internal const double DirectionsTileIconShadowWidth = 14;
		internal const double DirectionsTileIconShadowHeight = 8;
		/// <summary>
		/// Used as the crop offset for oversized back images, then negated as the icon's vertical
		/// shift so the icon follows the crop.
		/// </summary>
		internal const int DefaultYOffset = 20;
		private const string BackTileFileName = "BackTile.jpg";

		/// <summary>
		/// Returns a boolean telling if there is a pinned tile with the specified id.
		/// </summary>
		internal static bool HasPinnedTile(string id, bool checkForRoute = false)
		{
			// An empty id returns false without enumerating the active tiles.
			return !string.IsNullOrEmpty(id) && ShellTile.ActiveTiles.Any(x => HasIdentifier(x, id, checkForRoute));
		}

		/// <summary>
		/// Returns a boolean telling if there is a pinned tile with the specified location.
		/// </summary>
		internal static bool HasPinnedTile(GeoCoordinate coord, bool checkForRoute = false)
		{
			return coord != null && ShellTile.ActiveTiles.Any(x => HasLocation(x, coord, checkForRoute));
		}

		/// <summary>
		/// Returns a boolean telling if there is a pinned tile with the specified category or explore id.
		/// </summary>
		internal static bool HasPinnedExploreTile(string categoryId, string exploreId, bool isArTile = false)
		{
			// At least one id is required; when both are given, HasExploreId matches on the
			// category id only.
			return (!string.IsNullOrEmpty(categoryId) || !string.IsNullOrEmpty(exploreId)) && ShellTile.ActiveTiles.Any(
				x => 
					HasExploreId(x, categoryId, exploreId, isArTile));
		}

		/// <summary>
		/// Returns the array of ShellTiles with the specified id.
		/// </summary>
		internal static ShellTile[] GetPinnedTile(string id, bool checkForRoute = false)
		{
			// Returns an empty array rather than null, so callers can iterate without a null
			// check.
			return !string.IsNullOrEmpty(id) ? ShellTile.ActiveTiles.Where(x => HasIdentifier(x, id, checkForRoute)).ToArray() : new ShellTile[0];
		}

		/// <summary>
		/// Returns the array of ShellTiles with the specified location.
		/// </summary>
		internal static ShellTile[] GetPinnedTile(GeoCoordinate coord, bool checkForRoute = false)
		{
			return (coord != null) ? ShellTile.ActiveTiles.Where(x => HasLocation(x, coord, checkForRoute)).ToArray() : new ShellTile[0];
		}

		/// <summary>
		/// Removes the tile information that is no longer used from the storage.
		/// </summary>
		internal static void CleanupTiles()
		{
			// Runs on a thread-pool thread, so the method returns before any file is removed.
			ThreadPool.QueueUserWorkItem((w) =>
			{
				// One keep list per storage area; anything not named here is handed to
				// Storage.CleanTilesData as no longer used.
				var placeFilesToKeep = new List<string>();
				var exploreFilesToKeep = new List<string>();

				// The shared back image is kept even when no tile refers to it.
				placeFilesToKeep.Add(ShellTileHelper.BackTileFileName);

				foreach (var tile in ShellTile.ActiveTiles)
				{
					// URIs without a query, or with more than one '?', do not give exactly two
					// parts and are skipped, so none of their files are kept.
					var data = tile.NavigationUri.OriginalString.Split(new[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
					if (data.Length == 2)
					{
						if (data[0].Contains("/Nearby"))
						{
							var exploreData = data[1].Split('&');
							// Treats the first query parameter as the category:
							// "/Nearby?categoryId=x&startAr=True" gives ["categoryId", "x"].
							var category = exploreData[0].Split('=');
							if (category.Length > 1)
							{
								var categoryId = category[1];
								// "startAr=" + true formats as "startAr=True", and Contains on the
								// array needs an exact element match, not a substring.
								if (exploreData.Contains("startAr=" + true))
									categoryId = LiveSightTileMarker + categoryId;

								// Rebuilds the same escaped names that CreateIconicTile and
								// CreateArTile write for category tiles.
								var medium = CategoryMediumTileFilename(categoryId);
								exploreFilesToKeep.Add(medium);
								var small = SmallCategoryTileFilename(categoryId);
								exploreFilesToKeep.Add(small);
							}
						}
						else
						{
							// The first part that holds either key decides the file set; break
							// stops further parts from adding names.
							foreach (var part in data[1].Split('&'))
							{
								if (part.Contains(TileIdentifierQueryKey))
								{
									var id = part.Split('=')[1];
									// These names mirror the uid-based files written by
									// CreateFlipTile.
									placeFilesToKeep.Add(id + ".medium.jpg");
									placeFilesToKeep.Add(id + ".small.jpg");
									placeFilesToKeep.Add(id + ".wide.jpg");
									placeFilesToKeep.Add(id + ".dat");
									break;
								}
								else if (part.Contains("storagekey"))
								{
									var id = part.Split('=')[1];

									// The serialized data file is stored under the unprefixed id.
									exploreFilesToKeep.Add(id);

									// Unlike the Nearby branch, this is a substring test on the
									// whole query.
									if (data[1].Contains("startAr=" + true))
										id = LiveSightTileMarker + id;

									exploreFilesToKeep.Add(id);
									// Replacing '%' with '_' mirrors the escaping step in
									// GetCategoryTileFilename for the image file names.
									exploreFilesToKeep.Add(id.Replace('%', '_') + "_medium.png");
									exploreFilesToKeep.Add(id.Replace('%', '_') + "_small.png");
									exploreFilesToKeep.Add(id.Replace('%', '_') + "_wide.png");
									exploreFilesToKeep.Add(id.Replace('%', '_') + "_dat");
									break;
								}
							}
						}
					}
				}

				// Runs only after every tile has been scanned, so each keep list is complete
				// before any files are removed.
				Storage.CleanTilesData(Storage.TileType.Place, placeFilesToKeep);
				Storage.CleanTilesData(Storage.TileType.Explore, exploreFilesToKeep);
			});
		}

		/// <summary>
		/// Creates an explore tile, either iconic or LiveSight
		/// </summary>
		internal async static Task CreateExploreTile(ExploreResult exploreResult, bool isArTile = false)
		{
			if (isArTile)
				await CreateArTile(exploreResult);
			else
				await CreateIconicTile(exploreResult);
		}

		/// <summary>
		/// Creates a iconic tile
		/// </summary>
		internal async static Task CreateIconicTile(ExploreResult exploreResult)
		{
			// Without a title or managed icon, no tile is created and no error is raised.
			if (exploreResult != null && !string.IsNullOrEmpty(exploreResult.Title) && exploreResult.ManagedIcon != null)
			{
				Uri uri;
				string id;
				// A category id takes precedence. Explore-id tiles need the ExploreResult
				// serialized first, and if that fails nothing is pinned.
				if (exploreResult.Category != null && !string.IsNullOrEmpty(exploreResult.Category.Id))
				{
					id = exploreResult.Category.Id;
					uri = PlacesUriMapper.CreateUri(id, exploreResult.Title, false);
				}
				else if (!string.IsNullOrEmpty(exploreResult.Id))
				{
					if (!WriteExploreTileData(exploreResult))
						return;

					id = exploreResult.Id;
					uri = TileExploreUriMapper.CreateUri(exploreResult.Id, false);
				}
				else
				{
					return;
				}
				// Icon bytes are stored as-is under the escaped id, then referenced by the
				// returned isostore URIs.
				var mediumData = await PlacesIconHelper.GetMediumTileDataAsync(exploreResult);
				Uri medium;
				using (var mediumStream = new MemoryStream(mediumData))
				{
					var mediumFilename = CategoryMediumTileFilename(id);
					medium = Storage.WriteTileData(Storage.TileType.Explore, mediumFilename, mediumStream);
				}
				var smallData = await PlacesIconHelper.GetSmallTileDataAsync(exploreResult);
				Uri small;
				using (var smallStream = new MemoryStream(smallData))
				{
					var smallFilename = SmallCategoryTileFilename(id);
					small = Storage.WriteTileData(Storage.TileType.Explore, smallFilename, smallStream);
				}
				// Iconic explore tiles are created without wide support.
				CreateIconicTile(uri, exploreResult.Title, medium, small, false);
			}
		}

		/// <summary>
		/// Builds a LiveSight flip tile. The icon is composed over a flat theme-coloured background
		/// at medium and small sizes, and only the front images are set.
		/// </summary>
		internal async static Task CreateArTile(ExploreResult exploreResult)
		{
			if (exploreResult != null && !string.IsNullOrEmpty(exploreResult.Title) && exploreResult.ManagedIcon != null)
			{
				Uri uri;
				string id;
				if (exploreResult.Category != null && !string.IsNullOrEmpty(exploreResult.Category.Id))
				{
					id = exploreResult.Category.Id;
					uri = PlacesUriMapper.CreateUri(id, exploreResult.Title, true);
				}
				else if (!string.IsNullOrEmpty(exploreResult.Id))
				{
					if (!WriteExploreTileData(exploreResult))
						return;

					id = exploreResult.Id;
					uri = TileExploreUriMapper.CreateUri(exploreResult.Id, true);
				}
				else
				{
					return;
				}

				// The prefix is applied after the URI is built, so only the file names carry the
				// marker; the URI itself carries the AR flag.
				id = LiveSightTileMarker + id;

				// A single Image serves both sizes. After the medium render it has a parent, so
				// CreateTileImage copies it for the small one. Its 1x1 source never triggers
				// cropping, and Fill stretches it across the tile.
				var arTileBackImage = new Image
				{
					Source = GetHEREBackImage(),
					Stretch = Stretch.Fill
				};

				try
				{
					// The bitmap is sized to the tile, then SetSource replaces its content with
					// the decoded icon bytes.
					var mediumIconImage = new WriteableBitmap((int)MediumTileSize.Width, (int)MediumTileSize.Height);

					var arMediumIconData = await PlacesIconHelper.GetARMediumTileDataAsync(exploreResult);
					using (var stream = new MemoryStream())
					{
						stream.Write(arMediumIconData, 0, arMediumIconData.Length);
						stream.Position = 0;
						mediumIconImage.SetSource(stream);
					}

					var mediumIcon = new Image
					{
						Source = mediumIconImage,
						Stretch = Stretch.Fill,
					};

					Uri medium = null;
					// Scales the icon to 85% around its centre, since CreateTileImage sets the
					// render origin to (0.5, 0.5).
					var mediumIconTransform = new CompositeTransform
					{
						ScaleX = 0.85,
						ScaleY = 0.85
					};

					// Darkening is turned off so the flat background colour stays unshaded, and
					// the label text is empty.
					var tileImageWithArCategory = CreateTileImage(string.Empty, mediumIcon, arTileBackImage, MediumTileSize, mediumIconTransform, false);
					if (tileImageWithArCategory != null)
					{
						using (MemoryStream mediumStream = new MemoryStream())
						{
							// Encodes at full quality with no orientation change before writing to
							// Explore storage.
							tileImageWithArCategory.SaveJpeg(mediumStream, (int)MediumTileSize.Width, (int)MediumTileSize.Height, 0, 100);
							mediumStream.Position = 0;
							var mediumFilename = CategoryMediumTileFilename(id);
							medium = Storage.WriteTileData(Storage.TileType.Explore,
								mediumFilename,
								mediumStream);
						}
					}

					var smallIconImage = new WriteableBitmap((int)SmallTileSize.Width, (int)SmallTileSize.Height);

					var arSmallIconData = await PlacesIconHelper.GetARSmallTileDataAsync(exploreResult);
					using (var stream = new MemoryStream())
					{
						stream.Write(arSmallIconData, 0, arSmallIconData.Length);
						stream.Position = 0;
						smallIconImage.SetSource(stream);
					}

					var smallIcon = new Image
					{
						Source = smallIconImage,
						Stretch = Stretch.Fill
					};
					Uri small = null;
					var smallIconTransform = new CompositeTransform
					{
						ScaleX = 0.9,
						ScaleY = 0.9
					};

					var tileImageWithArCategorySmall = CreateTileImage(string.Empty, smallIcon, arTileBackImage, SmallTileSize, smallIconTransform, false);
					if (tileImageWithArCategorySmall != null)
					{
						using (MemoryStream mediumStream = new MemoryStream())
						{
							tileImageWithArCategorySmall.SaveJpeg(mediumStream, (int)SmallTileSize.Width, (int)SmallTileSize.Height, 0, 100);
							mediumStream.Position = 0;
							var smallFilename = SmallCategoryTileFilename(id);
							small = Storage.WriteTileData(Storage.TileType.Explore,
								smallFilename,
								mediumStream);
						}
					}
					// No back content is set, so this flip tile shows only its front images and
					// title.
					var flipTileData = new FlipTileData
					{
						BackgroundImage = medium,
						SmallBackgroundImage = small,
						Title = exploreResult.Title
					};

					// Any exception in the block, including one from ShellTile.Create or an icon
					// fetch, is swallowed, and the caller gets no signal.
					ShellTile.Create(uri, flipTileData, false);
				}
				catch
				{
					// ignored
				}
			}
		}

		/// <summary>
		/// Pins an iconic tile on the theme colour background. Creation failures are swallowed.
		/// </summary>
		internal static void CreateIconicTile(Uri uri, string title, Uri iconImage, Uri smallIconImage, bool supportsWide)
		{
			try
			{
				var tileData = new IconicTileData
				{
					IconImage = iconImage,
					SmallIconImage = smallIconImage,
					Title = title,
					BackgroundColor = HereThemeColor,
				};

				ShellTile.Create(uri, tileData, supportsWide);
			}
			catch
			{
				// ignored
			}
		}

		internal static void CreateFlipTile(
			Uri uri,
			string uid,
			string frontText,
			string backText,
			Image icon,
			Image backImage,
			Image wideBackImage = null,
			System.Windows.Media.Transform iconTransform = null,
			System.Windows.Media.Transform smallIconTransform = null,
			System.Windows.Media.Transform wideIconTranform = null,
			Stream additionalData = null)
		{
			// The uid prefixes every stored file name, so without it nothing could be written or
			// cleaned up later.
			if (uri == null || string.IsNullOrEmpty(uid))
			{
				return;
			}

			try
			{
				Uri mediumBackImageUri = null;
				{
					// Medium and small images are rendered from the same back image. The Parent
					// check in CreateTileImage copies it for the second render.
					var tileImage = CreateTileImage(frontText, icon, backImage, ShellTileHelper.MediumTileSize, iconTransform);

					if (tileImage != null)
					{
						using (MemoryStream mediumStream = new MemoryStream())
						{
							tileImage.SaveJpeg(mediumStream, (int)ShellTileHelper.MediumTileSize.Width, (int)ShellTileHelper.MediumTileSize.Height, 0, 100);
							mediumStream.Position = 0;
							mediumBackImageUri = Storage.WriteTileData(Storage.TileType.Place, uid + ".medium.jpg", mediumStream);
						}
					}
				}

				Uri smallBackImageUri = null;
				{
					var tileImage = CreateTileImage(frontText, icon, backImage, ShellTileHelper.SmallTileSize, smallIconTransform);

					if (tileImage != null)
					{
						using (MemoryStream smallStream = new MemoryStream())
						{
							tileImage.SaveJpeg(smallStream, (int)ShellTileHelper.SmallTileSize.Width, (int)ShellTileHelper.SmallTileSize.Height, 0, 100);
							smallStream.Position = 0;
							smallBackImageUri = Storage.WriteTileData(Storage.TileType.Place, uid + ".small.jpg", smallStream);
						}
					}
				}

				Uri wideBackImageUri = null;
				{
					// A wide image is made only when a wide back image is supplied, using the wide
					// transform or else the medium one.
					if (wideBackImage != null)
					{
						var tileImage = CreateTileImage(frontText, icon, wideBackImage, ShellTileHelper.WideTileSize, wideIconTranform ?? iconTransform);

						if (tileImage != null)
						{
							using (MemoryStream wideStream = new MemoryStream())
							{
								tileImage.SaveJpeg(wideStream, (int)ShellTileHelper.WideTileSize.Width, (int)ShellTileHelper.WideTileSize.Height, 0, 100);
								wideStream.Position = 0;
								wideBackImageUri = Storage.WriteTileData(Storage.TileType.Place, uid + ".wide.jpg", wideStream);
							}
						}
					}
				}

				// Stored as uid.dat, a name CleanupTiles keeps for tiles whose URI carries the
				// tile identifier.
				if (additionalData != null)
				{
					Storage.WriteTileData(Storage.TileType.Place, uid + ".dat", additionalData);
				}

				// Wide support, including the wide back face, depends only on whether a wide image
				// was written.
				var supportsWide = wideBackImageUri != null;

				// Both back faces reuse the shared 1x1 back image, which is created once by
				// GetBackTileUri.
				var tileData = new FlipTileData
				{
					BackContent = backText,
					BackBackgroundImage = GetBackTileUri(),
					WideBackBackgroundImage = supportsWide ? GetBackTileUri() : null,
					WideBackContent = supportsWide ? backText : null,
					SmallBackgroundImage = smallBackImageUri,
					BackgroundImage = mediumBackImageUri,
					WideBackgroundImage = wideBackImageUri
				};

				ShellTile.Create(uri, tileData, supportsWide);
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Stacks the back image, an optional 20% black overlay, a centred icon and a bottom label
		/// in a Grid, then renders it into a bitmap of the tile size.
		/// </summary>
		internal static WriteableBitmap CreateTileImage(string frontText, Image icon, Image backImage, Size tileSize, System.Windows.Media.Transform iconTransform = null, bool darken = true)
		{
			var shouldApplyYOffset = false;
			BitmapSource source = null;
			var root = new Grid();

			if (backImage != null)
			{
				// An element can have only one parent, so an Image already in a tree is replaced
				// by a fresh one with the same source.
				if (backImage.Parent != null)
				{
					backImage = new Image() { Source = backImage.Source };
				}
				source = backImage.Source as BitmapSource;
				if (source != null)
				{
					// Crops only when the source is larger than the tile in either dimension; for
					// example, an 800-pixel-tall source on a 336 tile is cropped with a 20-pixel
					// offset.
					if (tileSize.Width < source.PixelWidth || tileSize.Height < source.PixelHeight)
					{
						shouldApplyYOffset = true;
						ImageManipulationHelper.CropImage(tileSize, backImage, 0, DefaultYOffset);
					}
				}

				root.Children.Add(backImage);
			}

			if (darken)
			{
				// Darken
				var darkenImage = new Grid
				{
					Background = new SolidColorBrush(Colors.Black),
					Opacity = 0.2
				};
				root.Children.Add(darkenImage);
			}

			if (icon != null)
			{
				// Overlay
				var categoryOuter = new Image
				{
					Source = icon.Source,
					Stretch = Stretch.None,
				};
				// source is non-null here, because the offset flag is set only after a
				// BitmapSource was found.
				if (shouldApplyYOffset && iconTransform == null)
					iconTransform = new CompositeTransform() { TranslateY = -DefaultYOffset, ScaleX = (tileSize.Width / source.PixelWidth) * 2, ScaleY = (tileSize.Height / source.PixelHeight) * 2 };
				if (iconTransform != null)
				{
					categoryOuter.RenderTransform = iconTransform;
					categoryOuter.RenderTransformOrigin = new Point(0.5, 0.5);
				}

				categoryOuter.HorizontalAlignment = HorizontalAlignment.Center;
				categoryOuter.Stretch = Stretch.None;
				root.Children.Add(categoryOuter);
			}

			// Create label
			var textBlock = new TextBlock
			{
				Foreground = new SolidColorBrush(Colors.White),
				FontSize = 32,
				FontWeight = FontWeights.Medium,
				Text = frontText ?? string.Empty,
				TextAlignment = TextAlignment.Center,
				Margin = new Thickness(18, tileSize.Height - 45, 0, 0),
				FontStretch = System.Windows.FontStretches.SemiCondensed
			};
			// The label's top margin is the tile height minus 45, so on a medium tile it starts at
			// 291 and sits 18 pixels from the left edge.
			root.Children.Add(textBlock);

			var image = new WriteableBitmap((int)tileSize.Width, (int)tileSize.Height);
			image.Render(root, null);

			(root).UpdateLayout();
			// The grid is not in the visual tree, so Measure and Arrange give it a size before the
			// final Render, and Invalidate then pushes the pixels into the bitmap.
			root.Measure(tileSize);
			(root).Arrange(new Rect(0, 0, (int)tileSize.Width, (int)tileSize.Height));
			image.Render(root, null);
			image.Invalidate();
			return image;
		}


		/// <summary>
		/// A 1x1 bitmap in the theme colour, stretched as the AR tile background or saved as the
		/// shared back image.
		/// </summary>
		private static WriteableBitmap GetHEREBackImage()
		{
			// Create background image
			var root = new Grid();
			root.Background = new SolidColorBrush(HereThemeColor);

			root.Measure(new Size(1, 1));
			root.Arrange(new Rect(0, 0, 1, 1));
			var image = new WriteableBitmap(1, 1);
			image.Render(root, null);
			image.Invalidate();
			return image;
		}

		private static Uri GetBackTileUri()
		{
			Uri back;
			// The back image is written once on first use; later calls only return the stored URI,
			// and CleanupTiles always keeps the file.
			if (!Storage.CheckTileData(Storage.TileType.Place, ShellTileHelper.BackTileFileName))
			{
				using (var backStream = new MemoryStream())
				{

					GetHEREBackImage().SaveJpeg(backStream, 1, 1, 0, 100);
					backStream.Position = 0;
					back = Storage.WriteTileData(Storage.TileType.Place, ShellTileHelper.BackTileFileName, backStream);
				}
			}
			else
			{
				return Storage.GetTileUri(Storage.TileType.Place, ShellTileHelper.BackTileFileName);
			}
			return back;
		}

		private static bool HasIdentifier(ShellTile tile, string id, bool checkForRoute)
		{
			// checkForRoute true matches only URIs containing /Directions; false matches only
			// those without it, so place and route tiles for one id are told apart.
			var navUri = tile.NavigationUri != null ? tile.NavigationUri.ToString() : null;
			var result = !String.IsNullOrEmpty(navUri) && navUri.Contains("placeId=" + id);
			var containsDirections = !String.IsNullOrEmpty(navUri) && navUri.Contains("/Directions");

			if (result && checkForRoute)
			{
				return containsDirections;
			}
			else
			{
				return result && !containsDirections;
			}
		}

		private static bool HasLocation(ShellTile tile, GeoCoordinate coord, bool checkForRoute)
		{
			var navUri = tile.NavigationUri != null ? tile.NavigationUri.ToString() : string.Empty;
			// Invariant culture keeps '.' as the decimal separator, so 52.5 matches "52.5" in the
			// URI. Latitude and longitude are searched separately.
			var result = !string.IsNullOrEmpty(navUri) && navUri.Contains(String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", coord.Latitude))
				&& navUri.Contains(String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", coord.Longitude));
			var containsDirections = !string.IsNullOrEmpty(navUri) && navUri.Contains("/Directions");

			if (result && checkForRoute)
			{
				return containsDirections;
			}
			else
			{
				return result && !containsDirections;
			}
		}

		private static bool HasExploreId(ShellTile tile, string categoryId, string exploreId, bool isArTile = false)
		{
			var navUri = tile.NavigationUri != null ? tile.NavigationUri.ToString() : null;
			
			// With isArTile false, a tile matches if it has no startAr or has "startAr=False";
			// with true, it must contain "startAr=True".
			if (!string.IsNullOrEmpty(categoryId)) {
				return !String.IsNullOrEmpty (navUri) && navUri.Contains ("categoryId=" + categoryId)
					&& ((!isArTile && !navUri.Contains ("startAr")) || navUri.Contains ("startAr=" + isArTile));
			}

			return !string.IsNullOrEmpty(exploreId) && !String.IsNullOrEmpty(navUri) && navUri.Contains("storagekey=" + exploreId)
					&& ((!isArTile && !navUri.Contains("startAr")) || navUri.Contains("startAr=" + isArTile));
		}

		private static string CategoryMediumTileFilename(string category)
		{
			var sourceFile = GetCategoryTileFilename(category);
			return sourceFile + "_medium.png";
		}

		private static string SmallCategoryTileFilename(string category)
		{
			var sourceFile = GetCategoryTileFilename(category);
			return sourceFile + "_small.png";
		}

		/// <summary>
		/// For example, "eat drink" escapes to "eat%20drink" and becomes "eat_20drink", giving
		/// "eat_20drink_medium.png".
		/// </summary>
		private static string GetCategoryTileFilename(string category)
		{
			var sourceFile = Uri.EscapeDataString(category);
			sourceFile = sourceFile.Replace('%', '_');
			return sourceFile;
		}

		/// <summary>
		/// Stores the serialized result under the escaped explore id. Only a SerializationException
		/// is caught and reported as false, which makes the caller skip pinning.
		/// </summary>
		private static bool WriteExploreTileData(ExploreResult exploreResult)
		{
			try
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(ExploreResult));
				using (MemoryStream stream = new MemoryStream())
				{
					serializer.WriteObject(stream, exploreResult);
					stream.Position = 0;
					Storage.WriteTileData(Storage.TileType.Explore, Uri.EscapeDataString(exploreResult.Id), stream);
				}
			}
			catch (SerializationException)
			{
				//ignored
				return false;
			}
			return true;
		}
	}
}
