#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble.Data;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

#endregion

namespace CydeNo.UIComponents.MapEngines.Layers
{
    /// <summary>
    /// Map layer for favorites.
    /// </summary>
    public class FavoritesLayer : Layer
    {
        /// <summary>
        /// The application resource "MinShowFavZoomlvl" must exist and be a boxed int. Otherwise
        /// this cast throws when the type is first used.
        /// </summary>
        private static readonly int DisplayZoomLevel = (int)System.Windows.Application.Current.Resources["MinShowFavZoomlvl"];
        private readonly int starModeZIndex;
        private readonly int poiModeZIndex;

        private BackgroundWorker changePoiBackgroundWorker;

        private bool isDisabled;

        /// <summary>
        /// Create a new FavoritesLayer
        /// </summary>
        /// <param name="poiModeZIndex">
        /// The zIndex of the pins in PoiMode. So normally
        /// 10 is for normal pins, 20 for pins with popup
        /// and 30 for pins with popup open
        /// </param>
        public FavoritesLayer(int poiModeZIndex)
        {
            // PoiMode is still false here, so the initial visibility depends only on IsDisabled
            // and the enable conditions.
            UpdateIsVisible();
            PoiMode = false;
            // Star markers sit at z-index -2, below markers at default or positive z-indexes.
            // poiModeZIndex applies only in PoiMode.
            ZIndex = starModeZIndex = -2;

            this.poiModeZIndex = poiModeZIndex;

            // Without the favourites service, no favourite events are received and the layer is
            // never populated.
            if (ScbeService.Current != null)
            {
                ScbeService.Current.FavoriteAdded += OnFavoriteAdded;
                ScbeService.Current.FavoriteRemoved += OnFavoriteRemoved;
                ScbeService.Current.FavoritesUpdated += OnFavoritesUpdated;
                ScbeService.Current.FavoriteRenamed += OnFavoriteRenamed;
                ScbeService.Current.FavoritesRemoved += OnFavoritesRemoved;
                PopulateFavorites();
            }

            SettingsService.Current.ApplicationSettings.PropertyChanged += OnSettingsPropertyChanged;
            if (MapService.Current.MapControl != null)
            {
                // The zoom handler is attached only when the threshold can be reached. Otherwise
                // zoom changes never alter visibility after construction.
                if (DisplayZoomLevel >= OneWorld.Map.MinimumZoom)
                {
                    MapService.Current.MapControl.ZoomLevelChanged += OnMapControlZoomLevelChanged;
                }

                MapService.Current.MapControl.LocationSource.StatusChanged += OnLocationServiceStatusChanged;
            }
            if (MapsLocationWatcher.Current != null)
            {
                MapsLocationWatcher.Current.PeriodicLocationUpdated += OnLocationServicePeriodicLocationUpdated;
            }
        }

        /// <summary>
        /// Gets whether the layer is in PoiMode.
        /// That means the markers will be visible on all map levels.
        /// </summary>
        public bool PoiMode { get; private set; }

        /// <summary>
        /// Gets or sets whether the layer should be hidden independent of PoiMode.
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return isDisabled;
            }

            set
            {
                if (value == isDisabled)
                {
                    return;
                }

                isDisabled = value;
                OnIsDisabledChanged();
            }
        }

        internal static bool CheckEnableConditions()
        {
            var mapControl = MapService.Current.MapControl;
            // Favourites are enabled only when the setting is on and the zoom is strictly above
            // the threshold. With a threshold of 14, zoom 14 hides them and zoom 14.5 shows them.
            // Without a map control, only the setting counts.
            return SettingsService.Current.ApplicationSettings.FavoritesOnMapEnabled && (mapControl == null || DisplayZoomLevel < mapControl.ZoomLevel);
        }

        /// <summary>
        /// Switches between Star Mode and POI Mode
        /// </summary>
        /// <param name="toPins">
        /// True => convert to pins, poi mode
        /// False => convert to stars, star mode.
        /// </param>
        internal void SwitchMode(bool toPins)
        {
            ConvertMode(toPins, null);
        }

        /// <summary>
        /// Converts the provided items to pins and all other items to stars
        /// </summary>
        internal void ConvertStarsToPins(SearchResult[] results)
        {
            ConvertMode(true, results);
        }

        private void OnIsDisabledChanged()
        {
            UpdateIsVisible();
        }

        /// <summary>
        /// SCBE Event handler for when a new favorite is added.
        /// </summary>
        /// <remarks>FavoriteAdded is subscribed by the Layer once and is never unsubscribed.
        /// SCBE FavoriteAdded is a static event. It is very unlikely that the Layer object
        /// becomes available for gc before the application ends, thus even without subscribing
        /// it cannot be considered a memory leak</remarks>
        /// <param name="sender">An SCBE object that triggers the event</param>
        /// <param name="e">Additional information about the event being triggered</param>
        private void OnFavoriteAdded(object sender, ScbeResultArgs e)
        {
            if (e.Failed)
            {
                return;
            }
            try
            {
                var favorite = e.Data as SearchResult;
                var mapControl = MapService.Current.MapControl;
                if (mapControl != null && mapControl.IsInfoBubbleOpen)
                {
                    var placeInfoBubbleData = mapControl.InfoBubbleData as PlaceInfoBubbleData;
                    var bubbleSearchResult = placeInfoBubbleData != null ? placeInfoBubbleData.SearchResult : null;
                    if (bubbleSearchResult != null && favorite != null && bubbleSearchResult.Equals(favorite))
                    {
                        // The open bubble's result gets the new favourite's id and title, so the
                        // bubble reflects the favourite.
                        bubbleSearchResult.FavoriteId = favorite.FavoriteId;
                        bubbleSearchResult.FavoriteTitle = favorite.FavoriteTitle;
                    }
                }

                // The marker takes the layer's current mode.
                MapObjects.Add(favorite.GetFavoriteInfoBubbleData(PoiMode));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// SCBE Event handler for when a favorite is removed.
        /// </summary>
        /// <remarks>FavoriteRemoved is subscribed by the Layer once and is never unsubscribed.
        /// SCBE FavoriteRemoved is a static event. It is very unlikely that the Layer object
        /// becomes available for gc before the application ends, thus even without subscribing
        /// it cannot be considered a memory leak</remarks>
        /// <param name="sender">An SCBE object that triggers the event</param>
        /// <param name="e">Additional information about the event being triggered</param>
        private void OnFavoriteRemoved(object sender, ScbeResultArgs e)
        {
            if (e.Failed)
            {
                return;
            }

            var favorite = e.Data as SearchResult;
            if (favorite == null)
            {
                return;
            }

            // Only a favourite that already has a marker on this layer is removed and synced.
            var removedFavorite = GetBubbleData(favorite);
            if (removedFavorite == null)
            {
                return;
            }

            try
            {
                MapObjects.Remove(removedFavorite);
            }
            catch (Exception)
            {
            }

            // The marker's own result gets the id from the removal payload. Its title is cleared
            // if that payload is no longer a favourite.
            SyncFavoriteData(removedFavorite.SearchResult, favorite);
        }

        /// <summary>
        /// SCBE Event handler for when a favorite is renamed.
        /// </summary>
        /// <remarks>FavoriteRenamed is subscribed by the Layer once and is never unsubscribed.
        /// SCBE FavoriteRenamed is a static event. It is very unlikely that the Layer object
        /// becomes available for gc before the application ends, thus even without subscribing
        /// it cannot be considered a memory leak</remarks>
        /// <param name="sender">An SCBE object that triggers the event</param>
        /// <param name="e">Additional information about the event being triggered. The Data property returns the renamed favorite.
        /// </param>
        private void OnFavoriteRenamed(object sender, ScbeResultArgs e)
        {
            var favorite = e.Data as SearchResult;
            if (e.Failed || favorite == null)
            {
                return;
            }

            var removedFavorite = GetBubbleData(favorite);
            if (removedFavorite == null)
            {
                return;
            }

            // The replacement keeps the old marker's mode rather than the layer's mode, so a
            // renamed pin stays a pin.
            var favoriteBubble = favorite.GetFavoriteInfoBubbleData(removedFavorite.PoiMode);
            if (favoriteBubble == null)
            {
                return;
            }

            try
            {
                // Update swaps the marker in place instead of removing and re-adding it.
                MapObjects.Update(removedFavorite, favoriteBubble);
            }
            catch (Exception)
            {
            }

            SyncFavoriteData(removedFavorite.SearchResult, favorite);
        }

        private void OnFavoritesRemoved(object sender, ScbeResultArgs e)
        {
            var mapControl = MapService.Current.MapControl;
            if (mapControl == null)
            {
                return;
            }

            // Every map object in the layer is cleared, not only favourites.
            MapObjects.Clear();
        }

        /// <summary>
        /// SCBE Event handler for when the favorites data is updated.
        /// </summary>
        /// <remarks>FavoritesUpdated is subscribed by the Layer once and is never unsubscribed.
        /// SCBE FavoritesUpdated is a static event. It is very unlikely that the Layer object
        /// becomes available for gc before the application ends, thus even without subscribing
        /// it cannot be considered a memory leak</remarks>
        /// <param name="sender">An SCBE object that triggers the event</param>
        /// <param name="e">Additional information about the event being triggered</param>
        private void OnFavoritesUpdated(object sender, ScbeResultArgs e)
        {
            var mapControl = MapService.Current.MapControl;
            if (mapControl == null)
            {
                return;
            }

            var favInfo = e.Data as ScbeSyncedInfo<SearchResult>;

            // Merge introduces items both added/removed/updated at the same time
            if (favInfo != null)
            {
                if (favInfo.ItemsRemoved != null && favInfo.ItemsRemoved.Any())
                {
                    foreach (var favorite in favInfo.ItemsRemoved)
                    {
                        var removedFavorite = GetBubbleData(favorite);
                        if (removedFavorite == null)
                        {
                            continue;
                        }

                        try
                        {
                            MapObjects.Remove(favorite.GetFavoriteInfoBubbleData(false));
                        }
                        catch (Exception)
                        {
                        }

                        SyncFavoriteData(removedFavorite.SearchResult, favorite);
                    }
                }

                if (favInfo.ItemsAdded != null && favInfo.ItemsAdded.Any())
                {
                    try
                    {
                        MapObjects.AddRange(
                            favInfo.ItemsAdded.Select(
                                fav => fav.GetFavoriteInfoBubbleData(PoiMode)).ToList().Cast<IMarker>().ToList());
                    }
                    catch (Exception)
                    {
                    }
                }

                if (favInfo.ItemsUpdated != null && favInfo.ItemsUpdated.Any())
                {
                    var placeInfoBubbleData = (mapControl.IsInfoBubbleOpen
                        ? mapControl.InfoBubbleData as PlaceInfoBubbleData
                        : null);
                    var bubbleSearchResult = placeInfoBubbleData == null ? null : placeInfoBubbleData.SearchResult;
                    foreach (var favorite in favInfo.ItemsUpdated)
                    {
                        try
                        {
                            if (bubbleSearchResult != null)
                            {
                                // The open bubble is matched by id or by location, so a favourite
                                // whose id changed still refreshes its bubble.
                                if (bubbleSearchResult.Id == favorite.Id || bubbleSearchResult.Location == favorite.Location)
                                {
                                    placeInfoBubbleData.SearchResult = favorite;
                                }
                            }

                            // Updated favourites are replaced with markers in the layer's current
                            // mode.
                            var oldFavorite = GetBubbleData(favorite);
                            var newFavorite = favorite.GetFavoriteInfoBubbleData(PoiMode);
                            MapObjects.Remove(oldFavorite);
                            MapObjects.Add(newFavorite);
                            // If the old marker's bubble was open, it is reopened on the
                            // replacement so the user does not see it close.
                            if (oldFavorite.IsOpen)
                            {
                                newFavorite.Open(false);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            else if (e.RequestType == CommunicationRequestType.FavoritesUpdated && !e.Failed)
            {
                // Sync and Update introduces items added only
                PopulateFavorites();
            }
        }

        private FavoriteInfoBubbleData GetBubbleData(SearchResult searchResult)
        {
            // Markers are matched with SearchResult.Equals. Only the first match is returned.
            return MapObjects.OfType<FavoriteInfoBubbleData>().FirstOrDefault(mapObject => mapObject.SearchResult.Equals(searchResult));
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "FavoritesOnMapEnabled")
            {
                return;
            }

            // The layer's visibility is recomputed first, then each marker's own visibility.
            UpdateIsVisible();

            //// Hides chart when necessary. Necessary to do this when the preference to
            //// show/hide favorites on map is switched off in settings page
            foreach (IMapObject mapObject in MapObjects)
            {
                FavoriteInfoBubbleData pushpin = mapObject as FavoriteInfoBubbleData;
                if (pushpin == null)
                {
                    continue;
                }

                // Pins stay visible even when the setting is switched off. Stars follow the enable
                // conditions.
                pushpin.IsVisible = pushpin.PoiMode || CheckEnableConditions();
            }
        }

        private void UpdateIsVisible()
        {
            // A disabled layer is always hidden. Otherwise it is shown in PoiMode or when the
            // enable conditions hold.
            IsVisible = !IsDisabled && (PoiMode || CheckEnableConditions());
        }

        private void OnMapControlZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs args)
        {
            // In PoiMode the layer is visible at every zoom, so zoom changes are ignored.
            if (PoiMode)
            {
                return;
            }

            // This mirrors CheckEnableConditions, but it reads the zoom from the event arguments
            // rather than from the control.
            IsVisible = !IsDisabled && SettingsService.Current.ApplicationSettings.FavoritesOnMapEnabled
                && (DisplayZoomLevel < args.Zoom);
        }

        /// <summary>
        /// Event handler for when the LocationService changes its status.
        /// </summary>
        /// <param name="sender">The LocationService service.</param>
        /// <param name="e">Arguments about the event. </param>
        private void OnLocationServiceStatusChanged(object sender, LocationStatus e)
        {
            HandleLocationChange();
        }

        /// <summary>
        /// Event handler for when there is a new location from the LocationService.
        /// </summary>
        /// <param name="sender">The LocationService service.</param>
        /// <param name="e">Arguments about the event. </param>
        private void OnLocationServicePeriodicLocationUpdated(object sender, LocationChangedEventArgs e)
        {
            HandleLocationChange();
        }

        private void HandleLocationChange()
        {
            // Distances are refreshed only after favourites have been fetched and while a location
            // source exists.
            if (ScbeService.Current == null || !ScbeService.Current.FavoritesFetched)
            {
                return;
            }

            if (MapService.Current.MapControl == null || MapService.Current.MapControl.LocationSource == null)
            {
                return;
            }

            // Distances are recomputed for every place marker in the layer on each location event.
            PlacesHelper.UpdateDistanceValues(MapObjects.OfType<PlaceInfoBubbleData>()
                .Select(placeData => placeData.SearchResult).ToObservable(), null);
        }

        private void PopulateFavorites()
        {
            if (ScbeService.Current == null || !ScbeService.Current.FavoritesFetched)
            {
                return;
            }

            var favorites = ScbeService.Current.GetAllFavorites();
            // With no favourites, the layer is emptied. An open bubble for a favourite place gets
            // a fresh MarkerImage so it no longer shows a favourite marker.
            if (favorites == null || favorites.Count == 0)
            {
                MapObjects.Clear();
                var mapControl = MapService.Current.MapControl;
                var placeInfoBubbleData =
                    (mapControl == null || !mapControl.IsInfoBubbleOpen ? null : mapControl.InfoBubbleData) as
                    PlaceInfoBubbleData;
                if (mapControl != null && placeInfoBubbleData != null && placeInfoBubbleData.SearchResult != null
                    && placeInfoBubbleData.SearchResult.IsFavorite)
                {
                    var bubbleData = mapControl.InfoBubbleData as BubbleMarker;
                    bubbleData.MarkerImage = new MarkerImage();
                }
            }
            else
            {
                //// Do a clean-up if some pushpins still exist
                var mapFavorites = MapObjects.OfType<PlaceInfoBubbleData>().Select(
                           placeData => placeData.SearchResult).ToList();

                //// removes favorites on map, that aren't in favorites list
                var removedFavorites = mapFavorites.Except(favorites).ToList();
                foreach (var removedFav in removedFavorites)
                {
                    MapObjects.Remove(removedFav.GetFavoriteInfoBubbleData(false));
                }

                //// adds favorites to map, that are present in favorites list but not in the map list
                var addedFavorites = favorites.Except(mapFavorites).ToList();

                try
                {
                    // Favourites without a location are not drawn. Since they never get a marker,
                    // they appear as added again on every reconcile.
                    var infoBubbleDatasToAdd = addedFavorites.Where(fav => fav.Location != null)
                        .Select(fav => fav.GetFavoriteInfoBubbleData(PoiMode)).ToList();
                    if (infoBubbleDatasToAdd.Any())
                    {
                        MapObjects.AddRange(infoBubbleDatasToAdd);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Newly added markers get distances straight away instead of waiting for the next
            // location event.
            HandleLocationChange();
        }

        private void ConvertMode(bool toPins, SearchResult[] results)
        {
            // The layer's mode, visibility and z-index change immediately on the calling thread.
            // The markers change later on the worker.
            PoiMode = toPins;
            UpdateIsVisible();
            ZIndex = PoiMode ? poiModeZIndex : starModeZIndex;

            if (changePoiBackgroundWorker == null)
            {
                changePoiBackgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
                changePoiBackgroundWorker.DoWork += ChangePoiBackgroundWorkerDoWork;
            }

            // The lambda calls CheckEnableConditions when it runs, not when it is built. When the
            // start is deferred through RunWorkerCompleted, the flag therefore reflects the
            // settings and zoom at restart time.
            Action runWorkerAction = () => changePoiBackgroundWorker.RunWorkerAsync(new object[] { toPins, CheckEnableConditions(), results });

            // A BackgroundWorker cannot be started while it is busy. The running pass is cancelled
            // instead, and a new one is queued to start from its completion.
            if (changePoiBackgroundWorker.IsBusy)
            {
                // we can't use WaitOne on this thread because this is the very backgroundWorker it is waiting for...
                RunWorkerCompletedEventHandler handler = null;
                // The handler removes itself before restarting, so each queued restart runs once.
                // Without this, every later completion would start the worker again.
                handler = (s, a) =>
                {
                    changePoiBackgroundWorker.RunWorkerCompleted -= handler;
                    // Another queued restart may already have started the worker. This one then
                    // waits for that pass to end, so the latest request is applied last.
                    if (changePoiBackgroundWorker.IsBusy)
                    {
                        changePoiBackgroundWorker.RunWorkerCompleted += handler;
                        changePoiBackgroundWorker.CancelAsync();
                        return;
                    }

                    runWorkerAction();
                };

                changePoiBackgroundWorker.RunWorkerCompleted += handler;
                changePoiBackgroundWorker.CancelAsync();
            }
            else
            {
                runWorkerAction();
            }
        }

        /// <summary>
        /// Converts the items to the given mode
        /// </summary>
        private void ChangePoiBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as object[];
            // A missing or short argument array makes the pass do nothing.
            if (args == null || args.Length < 3)
            {
                return;
            }

            // An argument that is not a bool is read as false.
            var toPins = args[0] is bool ? (bool)args[0] : false;
            var checkEnable = args[1] is bool ? (bool)args[1] : false;
            var resultArray = args[2] as SearchResult[];

            foreach (IMapObject mapObject in MapObjects)
            {
                // Cancellation is checked per marker, so a cancelled pass can leave markers in
                // mixed modes. The queued restart then sets every marker again.
                if (changePoiBackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                FavoriteInfoBubbleData markerData = mapObject as FavoriteInfoBubbleData;
                if (markerData == null)
                {
                    continue;
                }

                // With no result array, every favourite takes the requested mode. With an array,
                // listed favourites take toPins and all others take the opposite. For example,
                // ConvertStarsToPins([A]) makes A a pin and every other favourite a star.
                markerData.PoiMode = resultArray == null ? toPins : resultArray.Any(r => markerData.SearchResult.Equals(r)) ? toPins : !toPins;
                // A pin is always shown. A star is shown only if the enable conditions held when
                // the pass was queued.
                markerData.IsVisible = markerData.PoiMode || checkEnable;
                markerData.ZIndex = markerData.PoiMode ? poiModeZIndex : starModeZIndex;
            }
        }

        /// <summary>
        /// Synchronizes the FavoriteData between to instances of SearchResult
        /// </summary>
        private void SyncFavoriteData(SearchResult dest, SearchResult src)
        {
            if (dest == null || src == null)
            {
                return;
            }
            // We must copy the ID for the Favorites implementation to understand which
            // Favorite we mean when operating with SearchResults
            dest.FavoriteId = src.FavoriteId;
            // The title is kept only while the source is still a favourite. Otherwise it is
            // cleared, while the id is always copied.
            dest.FavoriteTitle = src.IsFavorite ? src.FavoriteTitle : null;
        }
    }
}
