/*
 * Holds shared map layers and reconciles marker visibility between two layers that may hold equal
 * map objects. SyncLayers shows objects common to both layers in the first layer and hides them in
 * the second, and shows objects found in only one layer in that layer. The object whose info
 * bubble was open is not made visible as a marker; its bubble is reopened on the matching object
 * and recorded in the stored map navigation state.
 */
using CydeNo.Extensions;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.MapEngines.Layers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CydeNo.UIComponents.MapEngines.NMAA
{
    internal static class AppLayers
    {
        /// <summary>Holds nothing: some files import it under an alias.</summary>
        internal static class Data { }

        public static FavoritesLayer FavoritesLayer { get; internal set; }
        public static Layer PinLayer { get; internal set; }
        public static Layer MapRouteLayer { get; internal set; }
        internal static RouteLayer RouteLayer { get; set; }

        /// <summary>
        /// async void, so callers cannot await it, and bubble close and open may finish after
        /// control returns to them.
        /// </summary>
        public static async void SyncLayers(ILayer firstLayer, ILayer secondLayer)
        {
            // Captured only while a bubble is open; reassigned below when the bubble moves to the
            // first layer's copy.
            IFlippable oldBubbleData = (MapService.Current.MapControl != null && MapService.Current.MapControl.IsInfoBubbleOpen ? MapService.Current.MapControl.InfoBubbleData : null);
            IFlippable flippableData = null;
            var firstSyncing = firstLayer.MapObjects.Except(secondLayer.MapObjects);
            var secondSyncing = secondLayer.MapObjects.Except(firstLayer.MapObjects);
            var common = firstLayer.MapObjects.Intersect(secondLayer.MapObjects);
            foreach (var objectData in common)
            {
                var firstIcon = firstLayer.MapObjects.GetManagedMapIcon(objectData);
                var secondIcon = secondLayer.MapObjects.GetManagedMapIcon(objectData);
                var secondData = secondLayer.MapObjects.GetManagedMapObjectData(secondIcon);

                SyncingShowMarker(firstLayer, new[] { firstLayer.MapObjects.GetManagedMapObjectData(firstIcon) }, oldBubbleData);
                if (secondData != null)
                {
                    // If the second layer's hidden copy owned the open bubble, the bubble is
                    // closed there and reopened on the first layer's copy, which then becomes the
                    // remembered bubble data.
                    if (!secondData.IsVisible && secondData == oldBubbleData)
                    {
                        await oldBubbleData.Close(false);
                        oldBubbleData = firstLayer.MapObjects.GetManagedMapObjectData(firstIcon) as IFlippable;
                        if (oldBubbleData != null)
                        {
                            await oldBubbleData.Open();
                            flippableData = oldBubbleData;
                        }
                    }

                    secondData.IsVisible = false;
                }
            }

            //Show only visible markers
            var firstMarkers = firstSyncing as IList<IMapObject> ?? firstSyncing.ToList();
            // The difference lists were materialized once, so the bubble lookup below sees the
            // same objects as this visibility pass.
            SyncingShowMarker(firstLayer, firstMarkers, oldBubbleData);
            var secondMarkers = secondSyncing as IList<IMapObject> ?? secondSyncing.ToList();
            SyncingShowMarker(secondLayer, secondMarkers, oldBubbleData);


            //Open bubble if needed
            var bubbleData = (flippableData
                ?? (oldBubbleData != null ? (firstMarkers.FirstOrDefault(oldBubbleData.Equals) ?? secondMarkers.FirstOrDefault(oldBubbleData.Equals)) : null)) as IFlippable;
            // Uses the reopened first-layer copy if there is one, else the first exclusive object
            // equal to the old bubble data; the stored state is updated before the bubble opens.
            if (bubbleData != null)
            {
                var state = Storage.GetState() as MapNavigationMessage;
                if (state != null)
                {
                    state.InfoBubbleData = bubbleData;
                }

                await bubbleData.Open();
            }
        }

        /// <summary>
        /// Makes hidden, non-null objects visible, except one equal to openData, which is set
        /// hidden. On the favorites layer, favorite bubble data is shown only in POI mode or when
        /// favorites-on-map is enabled. Objects that are already visible are left as they are.
        /// </summary>
        private static void SyncingShowMarker(ILayer layer, IEnumerable<IMapObject> mapObjects, IMapObject openData)
        {
            var settings = SettingsService.Current.ApplicationSettings;
            Func<IMapObject, bool> toShow = m => !m.IsVisible;

            if (layer is FavoritesLayer)
            {
                toShow = m =>
                {
                    if (m.IsVisible) return false;
                    var favData = m as FavoriteInfoBubbleData;
                    return favData == null || favData.PoiMode || settings.FavoritesOnMapEnabled;
                };
            }

            (mapObjects.Where(m => m != null && toShow(m))).ToList()
                .ForEach(m =>
                    {
                        if (m != null)
                        {
                            m.IsVisible = openData == null || !m.Equals(openData);
                        }
                    });
        }
    }
}
