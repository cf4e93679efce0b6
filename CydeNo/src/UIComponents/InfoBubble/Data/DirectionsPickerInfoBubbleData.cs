/*
 * Turns a place info bubble into a directions pick prompt: the base is built with null as its
 * third argument, then distance and rating are set to -1 and the description becomes the localized
 * select text in the phone accent color.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using CydeNo.OneWorld;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.PolylineSeekBar.Extensions;
using CydeNo.i18n;

namespace CydeNo.UIComponents.InfoBubble.Data
{
    [InfoBubbleType(typeof(PlaceBubble))]
    [DataContract(Name = "DirectionsPickerInfoBubbleData")]
    internal class DirectionsPickerInfoBubbleData : PlaceInfoBubbleData
    {
        public DirectionsPickerInfoBubbleData(string placeId, SearchResult data, IMapSettings settings) : base(placeId, data, null, settings)
        {
            HandleUi();
            // Subscribed after the first reset, so each later non-null search result reapplies the
            // prompt.
            SearchResultChanged += OnSearchResultChanged;
        }

        protected void OnSearchResultChanged(object sender, EventArgs e)
        {
            if (SearchResult == null)
            {
                return;
            }

            HandleUi();
        }

        private void HandleUi()
        {
            Distance = -1;
            Rating = -1;
            Description = AppResources.INFOBUBBLE_SELECT;
            // The accent brush is read from application resources at each reset, and its color is
            // stored as a string.
            DescriptionColor = ((SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"]).Color.ToString();
        }

    }
}
