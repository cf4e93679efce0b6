/*
 * Maps /Nearby links, and restorable app state that holds places data, onto NearbyPage, building
 * the page's PlacesNavigationMessage from the query string. CreateUri writes the categoryId,
 * context and startAr keys that HandleQueryString reads back. MapUri calls CanHandle, fills
 * NavigationMessage.Current from the query only when no message is already pending, and returns
 * the NearbyPage pack URI. Saved state from Storage is copied into the new message first, so query
 * values such as latlon, zoom and the category override it.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using Microsoft.Phone.Controls;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.LiveSight;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// Represents the Uri mapper for NearbyPage
    /// </summary>
    public class PlacesUriMapper : AppUriMapper
    {
        /// <summary>
        /// Pack URI of the page every "/Nearby" link is redirected to; it lives in the CydeNo
        /// assembly.
        /// </summary>
        private static readonly Uri Uri = new Uri("/CydeNo;component/UIProcess/NearbyPage.xaml", UriKind.RelativeOrAbsolute);
        /// <summary>
        /// Represents the access uri to NearbyPage
        /// </summary>
        public const string PlacesAccessUri = "/Nearby";

        /// <summary>
        /// Gets the uri which maps to the page
        /// </summary>
        internal override Uri PageUri
        {
            get { return Uri; }
        }

        /// <summary>
        /// Gets the actual URI for this mapper target
        /// </summary>
        protected override string AccessUri
        {
            get { return PlacesAccessUri; }
        }

        internal const string CategoryQueryKey = "category";
        internal const string CategoryIdQueryKey = "categoryId";
        internal const string ContextQueryKey = "context";
        internal const string StartArQueryKey = "startAr";
        /// <summary>
        /// Creates the Uri.
        /// </summary>
        /// <param name="category">Category id</param>
        /// <param name="context">localized category title or context</param>
        /// <param name="ar">True for Start AR when page loaded</param>
        public static Uri CreateUri(string category, string context, bool ar = false)
        {
            var query = new Dictionary<string, string>
            {
                { CategoryIdQueryKey, category },
                { ContextQueryKey, context },
                { StartArQueryKey, ar.ToString() }
            };

            // All three keys go in, even when category or context is null, and ar becomes True or
            // False. Example: CreateUri("x", "Food", true) yields /Nearby with categoryId=x,
            // context=Food and startAr=True, which HandleQueryString routes through its categoryId
            // branch.
            return Helper.FormatQueryString(new Uri(PlacesAccessUri, UriKind.Relative), query);
        }

        /// <summary>
        /// Checks whether the Uri can be handled by this mapper
        /// </summary>
        /// <param name="uri">Uri to check.May be null</param>
        /// <returns>Whether the Uri can be handled</returns>
        public override bool CanHandle(Uri uri)
        {
            bool result;

            // When the app is restoring state and the stored state is a PlacesNavigationMessage,
            // the mapper claims the URI whatever its path; otherwise the base class decides.
            if (IsAppStateRestorable(uri))
            {
                if (Storage.GetState() is PlacesNavigationMessage)
                {
                    result = true;
                }
                else
                {
                    result = base.CanHandle(uri);
                }
            }
            else
            {
                result = base.CanHandle(uri);
            }

            return result;
        }

        /// <summary>
        /// Handles the mapping and returns the page's Uri
        /// </summary>
        /// <param name="uri">Uri to process</param>
        /// <returns>Returns the page's Uri or, if no suitable page was found,confirms the given Uri is valid.</returns>
        public override Uri MapUri(Uri uri)
        {
            if (this.CanHandle(uri))
            {
                // A message already set by the navigating code wins; the query string is parsed
                // only when none is pending, and an empty query leaves Current null.
                NavigationMessage.Current = NavigationMessage.Current ?? HandleQueryString(uri);
                return PageUri;
            }
            else
            {
                // URIs this mapper does not handle pass through unchanged.
                return uri;
            }
        }

        /// <summary>
        /// Handles query string
        /// </summary>
        protected PlacesNavigationMessage HandleQueryString(Uri uri)
        {
            PlacesNavigationMessage msg = null;
            try
            {
                var query = Helper.ParseQueryString(uri);
                if (query.Count == 0)
                {
                    // No query parameters means no message, so NearbyPage gets null instead of an
                    // empty message.
                    return null;
                }
                msg = new PlacesNavigationMessage();
                var savedState = Storage.GetState() as MapNavigationMessage;
                if (savedState != null)
                {
                    // Saved map state seeds the message before the query is read, so any key
                    // present in the query overrides the restored value.
                    savedState.CopyTo(msg, true);
                }
                if(query.ContainsKey("latlon"))
                {
                    GeoCoordinate center = ApplicationExtensions.ParseFrom(new GeoCoordinate(), query["latlon"]);
                    // A latlon that parses to a known coordinate becomes both the origin place and
                    // the map center and turns tracking off, so the map stays on that point;
                    // otherwise Center and Tracking keep the restored values.
                    if (center != GeoCoordinate.Unknown)
                    {
                        msg.Origin = new Place
                        {
                            Location = center
                        };

                        msg.Center = center;
                        msg.Tracking = false;
                    }
                }
                double zoom;
                // The zoom is parsed with the invariant culture, so zoom=14.5 gives ZoomLevel 14.5
                // whatever the device locale; an unparsable value leaves ZoomLevel as restored.
                if (query.ContainsKey("zoom") && double.TryParse(query["zoom"], NumberStyles.Number, CultureInfo.InvariantCulture, out zoom))
                {
                    msg.ZoomLevel = zoom;
                }
                if (query.ContainsKey(StartArQueryKey))
                {
                    var arPage = Application.Current.GetCurrentPage();
                    var arData = savedState as ArNavigationMessage;
                    // AR state from the saved message is copied only when a current page exists
                    // and the saved state is an ArNavigationMessage.
                    if (arPage != null 
                        && arData != null)
                    {
                        arData.CopyTo(msg);
                    }

                    bool isArRequested;
                    // TryParse accepts True in any letter case; any other value or a failed parse
                    // leaves isArRequested false, so startAr=False keeps any copied AR data but
                    // adds none.
                    bool.TryParse(query[StartArQueryKey], out isArRequested);

                    if (isArRequested)
                    {
                        // Existing AR data is kept; only when none was copied is a default created
                        // that opens in AR map mode with an around-me request.
                        msg.ArData = msg.ArData ?? new ArData { StartInArMapMode = true, UseAroundMeRequest = true };
                    }
                }

                if (query.ContainsKey(CategoryIdQueryKey))
                {
                    var category = query.ContainsKey(CategoryIdQueryKey)
                            ? Uri.UnescapeDataString(query[CategoryIdQueryKey])
                            : string.Empty;

                    // An empty categoryId or a missing PlaceService gives an empty ExploreResult
                    // instead of a lookup.
                    msg.ExploreCategory = !string.IsNullOrEmpty(category)  && PlaceService.Current != null
                                            ? PlaceService.Current.CreateExploreResultFromCategoryId(category)
                                            : new ExploreResult();

                    if (msg.ExploreCategory != null && string.IsNullOrEmpty(msg.ExploreCategory.Title))
                    {
                        var title = query.ContainsKey(ContextQueryKey)
                                        ? Uri.UnescapeDataString(query[ContextQueryKey])
                                        : string.Empty;

                        // The title falls back to the unescaped context value; when that is empty
                        // too and the category id is popular, the localized popular title is used.
                        if(string.IsNullOrEmpty(title) 
                            && msg.ExploreCategory.Category != null 
                            && msg.ExploreCategory.Category.Id.Equals("popular"))
                        {
                            title = i18n.AppResources.NEARBY_POPULAR_CATEGORY_UPPERCASE;
                        }
                        
                        msg.ExploreCategory.Title = title;
                    }
                }
                else if (query.ContainsKey(CategoryQueryKey))
                {
                    // In this branch the category key carries the title and the context key
                    // carries an href to explore from.
                    var title = Uri.UnescapeDataString(query[CategoryQueryKey]);
                    var href = query.ContainsKey(ContextQueryKey) ? Uri.UnescapeDataString(query[ContextQueryKey]) : string.Empty;

                    if (string.IsNullOrEmpty(href))
                    {
                        // Without an href the popular category is used, titled from the category
                        // value or, if that is empty, the localized popular title.
                        msg.ExploreCategory = PlaceService.Current.CreateExploreResultFromCategoryId("popular");
                        if (msg.ExploreCategory != null && string.IsNullOrEmpty(msg.ExploreCategory.Title))
                        {
                            if (string.IsNullOrEmpty(title))
                            {
                                title = i18n.AppResources.NEARBY_POPULAR_CATEGORY_UPPERCASE;
                            }

                            msg.ExploreCategory.Title = title;
                        }
                    }
                    else
                    {
                        // With an href the result is built from that URL and takes the category
                        // value as its title.
                        msg.ExploreCategory = PlaceService.Current.CreateExploreResultFromUrl(href);
                        msg.ExploreCategory.Title = title;
                    }
                }
            }
            catch (Exception)
            {

            }

            // Any exception inside the try ends parsing early; the message comes back with
            // whatever was set before the failure, or null if the failure came before the message
            // was created.
            return msg;
        }
    }
}
