namespace CydeNo.UIComponents.Helper
{
    using CydeNo.Services;
    using CydeNo.UIComponents.InfoBubble.Data;
    using static CydeNo.UIComponents.MapEngines.NMAA.AppLayers;
    using CydeNo.UIProcess.Converters;
    using NMAAData = CydeNo.UIComponents.MapEngines.NMAA.AppLayers.Data;
    using CydeNo.Services.Entities.Place;
    using OneWorld = CydeNo.OneWorld;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Device.Location;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Defines a class with static methods for working with places.
    /// </summary>
    public static class PlacesHelper
    {
        /// <summary>
        /// Represents a minimum distance needed to be changed in order to trigger distance change event update.
        /// </summary>
        private const double DistanceUpdateThreshold = 10;

        /// <summary>
        /// Represent a List of Address Category.
        /// </summary>
        public static readonly List<string> AddressCategories = new List<string> { "building" };

        /// <summary>
        /// Represents a dictionary of checking result for SetFavoriteInfoToResults Result.
        /// </summary>
        private static readonly Dictionary<Guid, bool> FavoriteCheckDictionary = new Dictionary<Guid, bool>();

        /// <summary>
        /// A converter that gets the appropriate <see cref="string"/> for a <see cref="SearchResult"/> and a pin type.
        /// </summary>
        private static PlaceNameConverter nameConverter;

        /// <summary>
        /// Last update position for location
        /// </summary>
        private static GeoCoordinate lastUpdatePos;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static PlacesHelper()
        {
            // Both location events funnel into UpdateDistance, so these subscriptions are what
            // keep cached result distances current for as long as the app runs.
            MapsLocationWatcher.Current.PeriodicLocationUpdated += OnLocationServiceLocationChanged;
            MapService.Current.MapControl.LocationSource.StatusChanged += OnLocationServiceStatusChanged;
        }

        /// <summary>
        /// Notification method to be called when a search has returned results.
        /// </summary>
        /// <param name="searchText">Search terms used for search operation.</param>
        /// <param name="results">Search results.</param>
        public static void SearchResultsReceived(string searchText, SearchResult[] results)
        {
            if (results == null || results.Length == 0)
            {
                return;
            }

            UpdateFavoriteInfoToResults(results);

            PlaceService.SearchCache.SetSearch(searchText, results);
        }

        /// <summary>
        /// Cancel the update favorite info tasks.
        /// </summary>
        /// <param name="guid">SetFavoriteInfoToResults() Result.</param>
        public static void CancelUpdateFavoriteAction(Guid guid)
        {
            if (FavoriteCheckDictionary.ContainsKey(guid))
            {
                FavoriteCheckDictionary[guid] = true;
            }
        }

        /// <summary>
        /// Update Favorite Information to the search results.
        /// </summary>
        /// <typeparam name="T">Type of Results. It should be SearchResult[] or List<SearchResult></typeparam>
        /// <param name="results">Source Results for which want to update Favorite Information.</param>
        /// <param name="action">Action should be performed when each result gets updated.</param>
        /// <returns>Guid of SetFavoriteInfoToResults result.</returns>
        public static Guid UpdateFavoriteInfoToResults<T>(this T results, Action<T> action = null) where T : IList<SearchResult>
        {
            if (results == null || results.Count == 0)
            {
                return Guid.Empty;
            }
            var key = Guid.NewGuid();
            // False marks the batch as live. CancelUpdateFavoriteAction flips it to true, which
            // suppresses the final callback without stopping the individual lookups.
            Helper.AddOrUpdate(FavoriteCheckDictionary, key, false);

            // Counts completed per-result callbacks. The batch callback fires only when this
            // reaches results.Count.
            var retCount = 0;
            Action<SearchResult, int> PerResultAction =
                (retResult, index) =>
                {
                    // Writes the result back at its original index, so the caller's list keeps its
                    // order regardless of the order in which the lookups finish.
                    results[index] = retResult;
                    // The batch action runs only after every result has reported back, which
                    // every result does, updated or not.
                    if (++retCount == results.Count)
                    {
                        if (action != null)
                        {
                            // A missing key or a key set to true (cancelled) both skip the action.
                            var checkResult = FavoriteCheckDictionary.ContainsKey(key) && !FavoriteCheckDictionary[key];
                            if (checkResult)
                            {
                                action(results);
                            }
                        }

                        // After completion the key is gone, so cancelling it later has no effect.
                        FavoriteCheckDictionary.Remove(key);
                    }
                };

            for (var i = 0; i < results.Count; i++)
            {
                UpdateFavoriteInfoToResult(results[i], PerResultAction, i);
            }

            return key;
        }

        /// <summary>
        /// Update Favorite Information to the search result.
        /// </summary>
        /// <param name="result">Source Result for which want to update Favorite Information.</param>
        /// <param name="action">Action should be performed when result has been checked, updated or not.</param>
        public static async void UpdateFavoriteInfoToResult(SearchResult result, Action<SearchResult, int> action = null, int index = -1)
        {
            // With no favourites service the result is reported unchanged.
            if (ScbeService.Current == null)
            {
                if (action != null)
                {
                    action(result, index);
                }

                return;
            }

            var scbeResult = await ScbeService.Current.CheckFavoriteStatusAsync(result);

            var retresultMismatch = false;
            // A failed or null reply leaves the favourite fields untouched, but the action still
            // runs with the unchanged result.
            if (scbeResult != null && !scbeResult.Failed)
            {
                if (scbeResult.Data != null)
                {
                    var scbeResultData = scbeResult.Data as SearchResult;
                    // The reply must describe the same place that was sent. On a mismatch the
                    // result is not updated, but is still reported unchanged.
                    retresultMismatch = scbeResultData == null || !scbeResultData.Equals(result);

                    if (!retresultMismatch)
                    {
                        var scbeResultFavorite = scbeResultData.IsFavorite;
                        // Non-favourites are reset to id 0 and a null title, which clears any
                        // stale favourite data on the result.
                        result.FavoriteId = scbeResultFavorite ? scbeResultData.FavoriteId : 0;
                        result.FavoriteTitle = scbeResultFavorite ? scbeResultData.FavoriteTitle : null;
                    }
                }
            }

            if (action != null)
            {
                action(result, index);
            }
        }

        /// <summary>
        /// Search results will populate the "cache".
        /// Clear all the previously reported results from the map before calling this method. 
        /// </summary>
        /// <param name="results">Results to be displayed on the map.</param>
        /// <param name="zoomToFirstSearchResult">A flag indicating whether the map should zoom to the first search result or not.</param>
        /// <param name="onePinOpen">A flag indicating whether the first pin (search result) should be open, triggering the InfoBubble to show.</param>
        /// <param name="saveTombstone">A flag indicating whether the Tombstone should be updated on Search, if "onePinOpen" is true.</param>
        /// <param name="animate">Animate zooming if possible (ignored for one-pin case).</param>
        /// <param name="action">Defines the type of view to be opened. Default value is place page.</param>
        /// <returns>The index of the relevant result.</returns>
        public static async Task<int> ShowSearchResultsOnMap(
            SearchResult[] results, 
            bool zoomToFirstSearchResult = true, 
            bool onePinOpen = true, 
            bool saveTombstone = true, 
            bool animate = true, 
            ActionType action = ActionType.OpenPlacePage)
        {
            // Returns -1 for a null or empty array. The return value is that index, or -1.
            var retVal = GetFirstRelevantIndex(results);

            // Without onePinOpen, or with no relevant index, no bubble is opened, but the pins are
            // still shown.
            var relevantResult = (onePinOpen && retVal >= 0) ? results[retVal] : null;

            await ShowSearchResultsOnMap(results, relevantResult, zoomToFirstSearchResult, saveTombstone, animate, action);

            return retVal;
        }

        /// <summary>
        /// Zooms to a place searched on map.
        /// </summary>
        /// <param name="relevantResult">A <see cref="SearchResult"/> search result that should be zoomed to.</param>
        /// <param name="callback">A delegate that should be executed when zoom has ended.</param>
        public static void ZoomSearchResults(SearchResult relevantResult, Action callback)
        {
            if (relevantResult == null || relevantResult.Location == null)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            var map = MapService.Current.MapControl;

            // Tracking is switched off so the map does not pull back to the user's position while
            // it moves to the result.
            MapService.Current.IsMapTracking = false;

            // check if search result lies within the exact map view or in the outer area of the map view
            if (OneWorld.MapMathHelper.WithinGeoBounds(OneWorld.MapMathHelper.GetExtendedViewGeoBounds(map.GetViewGeoBounds(), 1), relevantResult.Location))
            {
                // zoom level of 16 will be set, if the search result lies outside of the current map view:
                // this prevents "flickering" if the user wants to pan the map which was ready opened at the most detailed zoom level
                if (!OneWorld.MapMathHelper.WithinGeoBounds(map.GetViewGeoBounds(), relevantResult.Location))
                {
                    double bestZoomLevel;

                    // With a valid box, the fit covers the place's extent plus the current center,
                    // not just its point.
                    if (relevantResult.IsBoundingBoxValid)
                    {
                        // we include the map center here, because we always want the map center and the new center to stay visible at the same time
                        var rect = Microsoft.Phone.Maps.Controls.LocationRectangle.CreateBoundingRectangle(new List<GeoCoordinate> { relevantResult.BoundingBox.Northwest, relevantResult.BoundingBox.Southeast, map.Center });

                        bestZoomLevel = OneWorld.MapMathHelper.GetBestFitZoomLevel(rect.Northwest, rect.Southeast, map.ActualHeight, map.ActualWidth);
                    }
                    else
                    {
                        bestZoomLevel = OneWorld.MapMathHelper.GetBestFitZoomLevel(relevantResult.Location, map.Center, map.ActualHeight, map.ActualWidth);
                    }

                    // -1 from the fit means no zoom level can hold both points. Otherwise one
                    // level is taken off, leaving margin around both points.
                    if (!bestZoomLevel.Equals(-1))
                    {
                        bestZoomLevel--;
                        // The new center is the midpoint between the result and the old center, so
                        // both stay on screen after the move.
                        var newCenter = OneWorld.MapMathHelper.GetCenterBetweenGeoCoordinates(relevantResult.Location, map.Center);

                        if (callback != null)
                        {
                            // update map center after zoom has ended
                            EventHandler<OneWorld.MapViewChangedEventArgs> handler = null;

                            // The handler removes itself on the first ViewChanged, so the callback
                            // runs once per zoom.
                            handler = (s, e) =>
                            {
                                map.ViewChanged -= handler;
                                callback();
                            };

                            map.ViewChanged += handler;
                        }

                        map.SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind.Linear, newCenter, bestZoomLevel);
                        // Early return, so the callback is not also run synchronously below. Here
                        // it runs only after the animated view change ends.
                        return;
                    }
                    else
                    {
                        // bounding box doesn't fit into map view
                        map.SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind.None, relevantResult.Location, OneWorld.Map.ZoomStreetLevel);
                    }
                }
            }
            else
            {
                // For a result far outside the view, the map jumps there without animation, using
                // the result's own zoom level.
                var seachResultZoomLevel = GetSearchResultZoomLevel(relevantResult, OneWorld.Map.DefaultZoom);
                map.SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind.None, relevantResult.Location, seachResultZoomLevel);
            }

            // Also reached when the result is already inside the current view. The view is left as
            // is and the callback runs immediately.
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Gets zoom level of search result.
        /// </summary>
        /// <param name="result">The place search result.</param>
        /// <param name="defaultZoom">Default zoom value.</param>
        /// <returns>The zoom level.</returns>
        public static double GetSearchResultZoomLevel(SearchResult result, double defaultZoom)
        {
            var retVal = defaultZoom;

            if (result.IsBoundingBoxValid)
            {
                var map = MapService.Current.MapControl;
                var rect = result.BoundingBox;
                // Min keeps the result from being zoomed in closer than defaultZoom. For example,
                // a default of 16 and a best fit of 18 gives 16. A best fit of -1 also wins the
                // Min, so it is caught on the next line and the default is used instead.
                var bestFitZoomLevel = Math.Min(retVal, OneWorld.MapMathHelper.GetBestFitZoomLevel(rect.Northwest, rect.Southeast, map.ActualHeight, map.ActualWidth));
                retVal = bestFitZoomLevel.Equals(-1) ? retVal : bestFitZoomLevel;
            }
            else if (result.Categories != null && result.Categories.Any())
            {
                // Only a region or a city/town/village category switches to city zoom. Null
                // categories and empty ids are ignored.
                if (result.Categories.Where(category => category != null && !string.IsNullOrEmpty(category.Id)).Any(category => category.Id == "administrative-region" || category.Id == "city-town-village"))
                {
                    retVal = OneWorld.Map.ZoomCityLevel;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Search results will replace pins on map.
        /// </summary>
        /// <param name="searchResults">Search results collection.</param>
        public static void AddRecentsToMap(IEnumerable<SearchResult> searchResults)
        {
            if (searchResults != null)
            {
                // Recents are shown without zooming and without opening a bubble.
                PlacesHelper.ShowSearchResultsOnMap(searchResults.ToArray(), false, false);
            }
        }

        /// <summary>
        /// Adds a collection of search results to the map but only those which don't have a 3 star favorite rating.
        /// </summary>
        /// <param name="searchResults">Search results collection.</param>
        /// <param name="updateViewport">A value indicating whether the map viewport should be updated after pins are added, or not.</param>
        /// <param name="zoomToNearestIfTooFar">A value indicating whether the map viewport should be updated to closest item, if too far.</param>
        public static void AddCollectionToMap(IEnumerable<SearchResult> searchResults, bool updateViewport, bool zoomToNearestIfTooFar)
        {
            if (searchResults == null)
                return;

            // An array is reused as is. Other sequences are enumerated once here, so later passes
            // do not re-enumerate the source.
            var results = searchResults as SearchResult[] ?? searchResults.ToArray();
            FavoritesLayer.ConvertStarsToPins(results);

            if (!updateViewport)
                return;

            // Results without a known distance hold -1, so they sort ahead of every measured one.
            var shortestDistancePlace = results.OrderBy(s => s.Distance).FirstOrDefault();
            if (shortestDistancePlace == null)
                return;

            var map = MapService.Current.MapControl;
            var visible = map.GetViewGeoBounds();
            Microsoft.Phone.Maps.Controls.LocationRectangle locationRect;

            // Nothing changes when the nearest place is already visible.
            if (!OneWorld.MapMathHelper.WithinGeoBounds(visible, shortestDistancePlace.Location))
            {
                var extended = OneWorld.MapMathHelper.GetExtendedViewGeoBounds(visible, 1);

                if (OneWorld.MapMathHelper.WithinGeoBounds(extended, shortestDistancePlace.Location))
                {
                    // the pin is visible in the exteded region, zoom to extended
                    locationRect = extended;
                }
                else if (zoomToNearestIfTooFar)
                {
                    // One of the pins in far-off, just zoom to nearest and the current center - this will allow user to move to the next pin
                    locationRect = Microsoft.Phone.Maps.Controls.LocationRectangle.CreateBoundingRectangle(
                        new[] { shortestDistancePlace.Location, visible.Center});
                }
                else
                {
                    // pins are far off: keep all the pins in viewport
                    locationRect = Microsoft.Phone.Maps.Controls.LocationRectangle.CreateBoundingRectangle(
                        results.Select(r => r.Location));
                }

                // do NOT use animations, they break a lot of things...
                map.SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind.None, locationRect,
                    new Thickness(PlacesIconHelper.DefaultIconWidth / 2));
            }
        }

        /// <summary>
        /// Shows the search results on map, and performs all necessary pin updates.
        /// </summary>
        /// <param name="results">Search results.</param>
        /// <param name="pinToOpen">Pin to open.</param>
        /// <param name="zoomToFirstSearchResult">Flag that indicates whether the map should be zoomed to the first relevant search result.</param>
        /// <param name="saveTombstone">Flag that indicates whether the Tombstone should be updated.</param>
        /// <param name="animate">Animate zooming if possible (ignored for one-pin case).</param>
        /// <param name="action">Defines the type of view to be opened. Default value is place page.</param> 
        public static async Task ShowSearchResultsOnMap(SearchResult[] results, SearchResult pinToOpen, bool zoomToFirstSearchResult = true, bool saveTombstone = true, bool animate = true, ActionType action = ActionType.OpenPlacePage)
        {
            // Null is treated as empty, in which case no pins are added and the map is not moved.
            results = results ?? new SearchResult[0];

            if (results.Length > 0)
            {
                Action callback = async () =>
                {
                    // Pins are added inside the callback, so when zooming they appear only after
                    // the view change finishes.
                    AddResultsToMap(results, action);

                    // The pin is matched by SearchResult equality, so a different instance
                    // describing the same place still matches.
                    var infoBubbleData = pinToOpen == null ? null : PinLayer.MapObjects.OfType<PlaceInfoBubbleData>().FirstOrDefault(s => s != null && s.SearchResult != null && s.SearchResult.Equals(pinToOpen));
                   
                    // open the selected pin's bubble
                    if (infoBubbleData != null)
                    {
                        await infoBubbleData.Open();
                    }
                };

                if (zoomToFirstSearchResult)
                {
                    // A null pinToOpen makes ZoomSearchResults run the callback straight away
                    // without moving the map.
                    ZoomSearchResults(pinToOpen, callback);
                }
                else
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Adds the search results to the map.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="action">Defines the type of view to be opened. Default value is place page.</param> 
        private static void AddResultsToMap(IEnumerable<SearchResult> results, ActionType action)
        {
            if (results == null)
            {
                return;
            }

            // only add or remove pins that are really needed
            var searchResults = results as SearchResult[] ?? results.ToArray();
            // Pins are diffed by SearchResult equality. Only results that left the set are removed
            // and only new ones are added, so unchanged pins keep their objects.
            var existingResults = PinLayer.MapObjects.OfType<PlaceInfoBubbleData>().Select(placeData => placeData.SearchResult).ToList();
            var discardResults = existingResults.Except(searchResults).ToList();
            var retainedResults = searchResults.Except(existingResults).ToList();

            try
            {
                // Removal runs before adding, so a pin that is both discarded and re-added ends up
                // present. The action type picks which bubble data kind is built for the pins.
                PinLayer.MapObjects.RemoveRange(action == ActionType.OpenPlacePage ? discardResults.GetPlaceInfoBubbleData() : discardResults.GetDirectionsPickerInfoBubbleData());
                PinLayer.MapObjects.AddRange(action == ActionType.OpenPlacePage ? retainedResults.GetPlaceInfoBubbleData() : retainedResults.GetDirectionsPickerInfoBubbleData());
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Shows the information bubble for search result.
        /// </summary>
        /// <param name="sr">The search result.</param>
        /// <param name="useAnimation">Specifies if animations are used when opening the bubble.</param>
        /// <returns>Async task.</returns>
        public static async Task ShowInfoBubbleForSearchResult(SearchResult sr, bool useAnimation = true)
        {
            var infoBubbleData = PinLayer.MapObjects.OfType<PlaceInfoBubbleData>()
                    .FirstOrDefault(o => o.SearchResult.CompareTo(sr) == 0);
            if (infoBubbleData != null)
            {
                await MapService.Current.MapControl.ShowInfoBubble(infoBubbleData, useAnimation);
            }
        }

        /// <summary>
        /// Shows the appropriate error message for network failure.
        /// </summary>
        /// <param name="e">Communication result.</param>
        /// <param name="suppressMessage">A value indicating whether the message should show or not.</param>
        public static void ShowNetworkFailedMessage(CommunicationResultArgs e, bool suppressMessage = false)
        {
            // Marshalled to the UI thread because callers may report failures from a network
            // callback thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                ErrorHelper.ShowErrorMessage(e == null ? new CommunicationFailure(CommunicationFailReason.Unknown, suppressMessage) : new CommunicationFailure(e.FailReason, e.StatusCode,suppressMessage));
            });
        }

        /// <summary>
        /// Shows content upload failure message.
        /// </summary>
        /// <param name="e">Communication result.</param>
        public static void ShowUploadContentFailedMessage(CommunicationResultArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (e != null)
                {
                    switch (e.StatusCode)
                    {
                        // For 401, 404, 413, 501 errors, return proper error message
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.NotFound:
                        case System.Net.HttpStatusCode.RequestEntityTooLarge:
                        case System.Net.HttpStatusCode.NotImplemented:
                            ErrorHelper.ShowErrorMessage(new CommunicationFailure(CommunicationFailReason.AddContentFailed, e.StatusCode));
                            return;
                        case System.Net.HttpStatusCode.OK:
                            ErrorHelper.ShowErrorMessage(new CommunicationFailure(CommunicationFailReason.AddContentFailed, e.StatusCode));
                            return;
                    }
                }
                // A null result or any other status code falls back to the generic network failure
                // message.
                ShowNetworkFailedMessage(e);
            });
        }

        /// <summary>
        /// Updates all the values about the distance between location and given results.
        /// If null is passed as coordinate, distance will be calculated to current position when one is available.
        /// </summary>
        /// <param name="results">Results collection which should have distance values updated.</param>
        /// <param name="coord">Coordinate of latitude/longitude to calculate distance to.</param>
        public static void UpdateDistanceValues(this ObservableCollection<SearchResult> results, GeoCoordinate coord = null)
        {
            var map = MapService.Current.MapControl;

            if (results == null || map == null || map.LocationSource == null)
            {
                return;
            }

            // A null or unknown coordinate falls back to the location source's current position.
            var location = coord == null || coord.IsUnknown ? map.LocationSource.Location : coord;

            foreach (var result in results)
            {
                UpdateDistanceThroughBinding(result, location);
            }
        }

        /// <summary>
        /// Updates the distance value. It should be used in case the belonging partial class is not bound to any data object.
        /// Otherwise it is easier to directly bind the distance value in XAML.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="location">The location.</param>
        public static void UpdateDistanceThroughBinding(this SearchResult result, GeoCoordinate location = null)
        {
            if (result == null)
            {
                return;
            }

            location = location ?? MapService.Current.MapControl.LocationSource.Location;

            // -1 marks the distance as unknown, both when the result has no location and when
            // positioning is unavailable.
            if (result.Location == null || MapService.Current.MapControl.LocationSource.Status != OneWorld.LocationStatus.Available)
            {
                result.Distance = -1;
            }
            else
            {
                try
                {
                    // The distance in metres is truncated, so 12.7 m becomes 12.
                    result.Distance = (int)location.GetDistanceTo(result.Location);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Triggers the Distance change event across the relevant objects.
        /// </summary>
        public static void TriggerDistancesUpdate()
        {
            // With no cached search there is nothing to refresh, so the open bubble and recents
            // are skipped too.
            if (PlaceService.SearchCache == null || PlaceService.SearchCache.Count == 0)
            {
                return;
            }

            // Only a place bubble carries a distance. Other bubble kinds are left alone.
            if (MapService.Current.MapControl.InfoBubbleData != null)
            {
                var placeData = MapService.Current.MapControl.InfoBubbleData as PlaceInfoBubbleData;
                
                if (placeData != null)
                {
                    placeData.UpdateDistanceProperty();
                }
            }

            foreach (var result in PlaceService.SearchCache.Result)
            {
                result.UpdateDistanceProperty();
            }

            var recentResults = PlaceService.Current.GetRecentPlaces();

            foreach (var result in recentResults)
            {
                result.UpdateDistanceProperty();
            }
        }

        /// <summary>
        /// Clears the search results and close open InfoBubble.
        /// </summary>
        /// <param name="closeBubble">If set to <c>true</c> [close bubble].</param>
        public static void ClearSearchResults(bool closeBubble = true)
        {
            if (closeBubble)
            {
                MapService.Current.CloseInfoBubble();
            }
            
            if (MapService.Current.MapControl != null)
            {
                // Clearing all map objects removes every pin in the layer, not only search pins.
                PinLayer.MapObjects.Clear();
            }

            if (PlaceService.SearchCache != null)
            {
                PlaceService.SearchCache.ClearHighlightedPinID();
            }
        }

        /// <summary>
        /// Gets the first relevant result; this method returns the first non-sponsored entry.
        /// </summary>
        /// <param name="results">Search results collection.</param>
        /// <param name="searchCenter">Center of the search.</param>
        /// <returns>First relevant result, or null.</returns>
        public static SearchResult GetFirstRelevantResult(SearchResult[] results, GeoCoordinate searchCenter = null)
        {
            var index = GetFirstRelevantIndex(results, searchCenter);
            if (index < 0)
            {
                return null;
            }

            return results[index];
        }

        /// <summary>
        /// Gets the index of the first relevant result; this method returns the first non-sponsored entry.
        /// This method will return the entry actually displayed on map.
        /// </summary>
        /// <param name="results">Search results collection.</param>
        /// <param name="searchCenter">Center of the search.</param>
        /// <returns>Index of the first relevant result, or -1.</returns>
        public static int GetFirstRelevantIndex(SearchResult[] results, GeoCoordinate searchCenter = null)
        {
            if (results == null)
            {
                return -1;
            }

            if (results.Length == 0)
            {
                return -1;
            }

            // Selection applies only when the first entry is sponsored and there is more than one
            // entry. Otherwise index 0 is returned.
            if (results[0].Sponsored && results.Length > 1)
            {
                var firstResultIndex = 0;
                var firstRelevantResult = results[firstResultIndex];
                if (searchCenter == null)
                {
                    searchCenter = MapService.Current.MapControl.Center;
                }

                // Walks past leading sponsored entries, remembering the last sponsored one seen,
                // until the first non-sponsored entry.
                for (var i = 1; i < results.Length; i++)
                {
                    if (results[i].Sponsored == false)
                    {
                        var firstRelevantResultDistance = OneWorld.MapMathHelper.GetDistanceBetweenGeoCoordinates(firstRelevantResult.Location, searchCenter);
                        var distance = OneWorld.MapMathHelper.GetDistanceBetweenGeoCoordinates(results[i].Location, searchCenter);
                        // The non-sponsored entry wins only if it is strictly closer to the search
                        // center than the last sponsored entry before it. Ties go to the sponsored
                        // one. Example: sponsored at 500 m and non-sponsored at 800 m gives the
                        // sponsored index.
                        if (!(firstRelevantResultDistance <= distance))
                        {
                            return i;
                        }
                        return firstResultIndex;
                    }

                    firstResultIndex = i;
                    firstRelevantResult = results[i];
                }
            }

            // Reached when every entry is sponsored, in which case the first one is used.
            return 0;
        }

        /// <summary>
        /// Checks if specific <see cref="SearchResult"/> is same with the one 
        /// currently shown in the InfoBubble.
        /// </summary>
        /// <param name="result">Result to compare</param>
        /// <returns>True if search results are same otherwise false.</returns>
        public static bool IsInfoBubbleResult(SearchResult result)
        {
            var marker = MapService.Current.MapControl.InfoBubbleData;
            if (marker == null || result == null)
            {
                return false;
            }

            var data = marker as PlaceInfoBubbleData;
            if (data != null)
            {
                return result.Equals(data.SearchResult);
            }

            // Reverse-geocode bubbles are compared by location first and by address only when a
            // location is missing.
            var searchCoordinates = marker as OneWorld.RevGeoInfoBubbleData;
            if (searchCoordinates != null)
            {
                if (searchCoordinates.Location != null && result.Location != null)
                {
                    return searchCoordinates.Location.Equals(result.Location);
                }

                if (searchCoordinates.Address != null && result.Address != null)
                {
                    return searchCoordinates.Address.Equals(result.Address);
                }
            }

            // As a last resort, bubble data is built from the result and compared with the open
            // bubble.
            data = result.GetPlaceInfoBubbleData() as PlaceInfoBubbleData;
            return data != null && data.Equals(marker);
        }

        /// <summary>
        /// Checks if link contains coordinates.
        /// </summary>
        /// <param name="link">Link to be checked.</param>
        /// <returns>True if contains coordinates, false otherwise</returns>
        public static bool LinkContainsGeoCoordinates(string link)
        {
            // Plain substring checks on the query and path markers. There is no URL parsing.
            return !string.IsNullOrEmpty(link) && (link.Contains("?c=") || link.Contains("&c=") || link.Contains("/l/"));
        }

        /// <summary>
        /// Checks if link contains Particular place's on Map id.
        /// </summary>
        /// <param name="link">Link to be checked.</param>
        /// <returns>True if contains links, false otherwise</returns>
        public static bool LinkContainsPlaceId(string link)
        {
            return !string.IsNullOrEmpty(link) && (link.Contains("?pid=") || link.Contains("&pid="));
        }

        /// <summary>
        /// Gets the display name of the given place.
        /// </summary>
        /// <param name="place">Place which name is requested.</param>
        /// <param name="defaultName">Name to use when place name is missing.</param>
        /// <returns>The name that should be used for displaying the place.</returns>
        public static string PlaceName(SearchResult place, string defaultName = null)
        {
            if (nameConverter == null)
            {
                // The converter is created lazily once and reused for all later calls.
                nameConverter = new PlaceNameConverter();
            }

            // defaultName goes in as the converter parameter and is used when the place has no
            // name.
            return nameConverter.Convert(place, null, defaultName, null) as string;
        }

        /// <summary>
        /// Updates the distance for all current search results to current location.
        /// </summary>
        public static void UpdateDistance()
        {
            var map = MapService.Current.MapControl;

            if (map.LocationSource.Status != OneWorld.LocationStatus.Available || 
                PlaceService.SearchCache == null ||
                PlaceService.SearchCache.Count == 0)
            {
                return;
            }

            var currentLocation = map.LocationSource.Location;

            // Moves under the 10 m threshold are ignored. For example, a 7 m step since the last
            // update causes no recalculation.
            if (lastUpdatePos != null && lastUpdatePos.GetDistanceTo(currentLocation) < DistanceUpdateThreshold)
            {
                return;
            }
                 
            // The position is recorded before the background work runs, so rapid updates compare
            // against it at once.
            lastUpdatePos = currentLocation;
            
                var bw = new BackgroundWorker();
                SearchResult[] results = null;
                // The cache can be cleared between scheduling and running, so it is checked again
                // on the worker thread.
                bw.DoWork += (s, a) =>
                {
                    if (PlaceService.SearchCache == null || PlaceService.SearchCache.Count == 0)
                    {
                        return;
                    }
                    
                    results = PlaceService.SearchCache.Result;
                    foreach (var result in results)
                    {
                        UpdateDistanceThroughBinding(result, currentLocation);
                    }
                };
                // Back on the UI thread, where the location events arrive, re-setting the same query
                // and results pushes the refreshed distances to whatever observes the cache. A search
                // that replaced the results meanwhile is left as it is.
                bw.RunWorkerCompleted += (s, a) =>
                {
                    if (results != null && results == PlaceService.SearchCache.Result)
                    {
                        PlaceService.SearchCache.SetSearch(PlaceService.SearchCache.Query, results);
                    }
                };
                bw.RunWorkerAsync();

        }

        /// <summary>
        /// Called when location service lcoation changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">LocationChangedEventArgs instance with the event data.</param>
        private static void OnLocationServiceLocationChanged(object sender, OneWorld.LocationChangedEventArgs e)
        {
            PlacesHelper.UpdateDistance();
        }

        /// <summary>
        /// Called when location service status changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">LocationStatusEventArgs instance with the event data.</param>
        private static void OnLocationServiceStatusChanged(object sender, OneWorld.LocationStatus e)
        {
            PlacesHelper.UpdateDistance();
        }
    }
}
