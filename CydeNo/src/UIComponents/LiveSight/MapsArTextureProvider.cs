/*
 * Supplies LiveSight detail textures for place markers by rendering an ArPlaceDetails element at
 * 0.85 opacity, and leaves other markers to the base provider. While a place's detail texture
 * exists, the provider listens to the place's title changes and Distance changes. It updates the
 * cached element and has the base refresh the texture only when the element's Update returns true.
 * The handlers are removed when the base reports the texture removed, or when an update finds no
 * matching cached texture.
 */
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;
using System;
using System.ComponentModel;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Info;
using CydeNo.OneWorld;
using CydeNo.UIComponents.InfoBubble.Data;

namespace CydeNo.UIComponents.LiveSight
{
    public class MapsArTextureProvider : LiveSightTextureProvider
    {
        private const float DetailTextureOpacity = 0.85f;

        protected override Texture GetDetailTexture(IMarker marker)
        {
            // Place bubble data is itself the marker, so the same object carries both events.
            var placeData = marker as PlaceInfoBubbleData;
            if (placeData != null)
            {
                // Already detailed textures need to be updated on title changes.
                marker.TitleChanged -= OnMarkerTitleChanged;
                // Removing first keeps exactly one subscription when the same marker is given a
                // detail texture more than once.
                marker.TitleChanged += OnMarkerTitleChanged;

                // Already detailed textures need to be updated on distance changes.
                placeData.PropertyChanged -= OnPlaceDataPropertyChanged;
                placeData.PropertyChanged += OnPlaceDataPropertyChanged;

                ArPlaceDetails arPlaceDetails = new ArPlaceDetails(placeData);
                return CreateFrameworkElementTexture(arPlaceDetails, DetailTextureOpacity);
            }
            return base.GetDetailTexture(marker);
        }

        protected override void OnDetailTextureRemoved(IMarker marker)
        {
            // The title handler is removed for any marker kind, while only place data also has the
            // PropertyChanged handler.
            marker.TitleChanged -= OnMarkerTitleChanged;

            if (marker is PlaceInfoBubbleData)
            {
                ((PlaceInfoBubbleData)marker).PropertyChanged -= OnPlaceDataPropertyChanged;
            }
        }

        private void OnMarkerTitleChanged(object sender, EventArgs args)
        {
            PlaceInfoBubbleData placeData = sender as PlaceInfoBubbleData;
            if (placeData == null)
            {
                return;
            }
            UpdateMarkerDetailsTexture(placeData);
        }
        
        private void OnPlaceDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other property changes, and null args, leave the texture untouched.
            if (args == null || args.PropertyName != "Distance")
            {
                return;
            }

            PlaceInfoBubbleData placeData = sender as PlaceInfoBubbleData;
            if (placeData == null)
            {
                return;
            }
            UpdateMarkerDetailsTexture(placeData);
        }

        private void UpdateMarkerDetailsTexture(PlaceInfoBubbleData placeData)
        {
            // The cached texture comes from the base provider, and the handlers below depend on it
            // still being there.
            FrameworkElementTexture cachedDetailTexture = GetCachedDetailTexture(placeData) as FrameworkElementTexture;
            if (cachedDetailTexture == null)
            {
                // No details texture available => unregister update callbacks.
                placeData.TitleChanged -= OnMarkerTitleChanged;
                placeData.PropertyChanged -= OnPlaceDataPropertyChanged;
                return;
            }

            ArPlaceDetails arPlaceDetails = cachedDetailTexture.Element as ArPlaceDetails;
            if (arPlaceDetails == null)
            {
                // Marker details on the Texture should be ArPlaceDetails. If not => unregister update callbacks.
                placeData.TitleChanged -= OnMarkerTitleChanged;
                placeData.PropertyChanged -= OnPlaceDataPropertyChanged;
                return;
            }

            // The texture is re-rendered only when Update returns true.
            if (arPlaceDetails.Update(placeData))
            {
                UpdateDetailsTexture(placeData);
            }
        }

    }
}
