/*
 * Builds the LiveSight details card for a place in code: a black grid with a title row, then a
 * rating on the left and a distance on the right. The constructor builds the content. If it was
 * given null data, the content stays null and the first Update that has data builds it. Later
 * Update calls change only the text and rating that differ, and report whether anything changed.
 * Sizes go through the scale helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CydeNo.OneWorld;
using System.Threading;
using CydeNo.Services;

namespace CydeNo.UIComponents.LiveSight
{
    public class ArPlaceDetails : UserControl
    {
        // As we do not use bindings, the Implicit Styles applying will have no effect and we need our
        // own custom implementation right in this control.

        internal const double VgaDetailsMinWidth = 110;
        internal const double VgaDetailsMaxWidth = 198;
        /// <summary>
        /// At a scale of 1, ScaleDouble(22) returns 22 and thicknesses come back unchanged.
        /// </summary>
        private const double UiScale = 1;

        /// <summary>
        /// These stay null until InitializeComponent has run with non-null data, and Update uses
        /// titleBlock to tell whether that has happened.
        /// </summary>
        private TextBlock titleBlock;
        private TextBlock distanceBlock;
        private Rating ratingControl;

        public ArPlaceDetails(PlaceInfoBubbleData placeData)
        {
            this.Content = InitializeComponent(placeData);
        }

        /// <summary>
        /// Update the data-related properties of the component, returning whether it has beeen changed or not.
        /// </summary>        
        public bool Update(PlaceInfoBubbleData placeData)
        {
            bool updated = false;

            if (titleBlock == null)
            {
                this.Content = InitializeComponent(placeData);
                // With null data the content is still null, so false is returned and a later
                // Update can try again.
                return this.Content != null;
            }

            // Null data clears the card: empty title, rating -1 and empty distance.
            string title = placeData == null ? string.Empty : placeData.Title;
            if (title != titleBlock.Text)
            {
                titleBlock.Text = title;
                updated = true;
            }

            double rating = placeData == null ? -1 : (double)placeData.Rating;
            // Equals compares the double rating values, so setting the same value again does not
            // count as a change.
            if (!rating.Equals(ratingControl.RateValue))
            {
                ratingControl.RateValue = rating;
                updated = true;
            }

            string distance = placeData == null ? string.Empty : GetFormatedDistance(placeData.Distance);
            if (distanceBlock.Text != distance)
            {
                distanceBlock.Text = distance;
                updated = true;
            }

            return updated;
        }

        static private string GetFormatedDistance(int dist)
        {
            // Needs MapService.Current.MapControl to be set, because its settings feed the
            // distance unit converter.
            IMapSettings settings = MapService.Current.MapControl.Settings;
            var converter = new DistanceValueUnitObjectConverter(settings);

            // The converter returns a ValueUnit for the current UI culture, and only its short
            // translated text is shown.
            return ((ValueUnit)converter.Convert((object)dist, null, DistanceValueUnitObjectConverter.ConvertType.TranslationShortInfoBubble, Thread.CurrentThread.CurrentUICulture)).TranslationShort;
        }

        static private Thickness ScaleThickness(Thickness thickness)
        {
            return new Thickness(thickness.Left * UiScale, thickness.Top * UiScale, thickness.Right * UiScale, thickness.Bottom * UiScale);
        }

        static private double ScaleDouble(double num)
        {
            return num * UiScale;
        }

        /// <summary>
        /// Returns null for null data, and the blocks used by Update are then made by a later Update with data.
        /// </summary>
        UIElement InitializeComponent(PlaceInfoBubbleData placeData)
        {
            if (placeData == null)
                return null;

            // The Live Sight details element is an 2x3 grid showing information about the place
            // | Title         |
            // | Rate | Dist   |

            MinHeight = Texture.IconHeight * UiScale;
            MaxHeight = Texture.IconHeight * UiScale;
            MinWidth = VgaDetailsMinWidth;
            MaxWidth = VgaDetailsMaxWidth;
            var root = new Grid
            {
                Background = new SolidColorBrush(Colors.Black),
            };

            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });    // Title
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });    // Rate and distance text

            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });  // Rate
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  // Spacer
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });  // Distance


            titleBlock = new TextBlock
            {
                FontWeight = FontWeights.SemiBold,
                TextWrapping = System.Windows.TextWrapping.NoWrap,
                FontSize = ScaleDouble(22),
                Foreground = new SolidColorBrush(Colors.White),
                Text = placeData.Title,
                Margin = ScaleThickness(new Thickness(12, 7, 0, 5)),
            };
            
            ratingControl = new Rating
            {
                Width = ScaleDouble(100),
                StarFrontBrush = new SolidColorBrush(Colors.White),
                RateValue = placeData.Rating,
                Visibility = placeData.RatingVisibility,
                Margin = ScaleThickness(new Thickness(12, 0, 0, 12)),
            };

            distanceBlock = new TextBlock
            {
                Text = GetFormatedDistance(placeData.Distance),
                Visibility = placeData.DistanceVisibility,
                FontSize = ScaleDouble(18),
                Foreground = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153)),
                Margin = ScaleThickness(new Thickness(12, 0, 10, 12)),
            };

            Grid.SetRow(titleBlock, 0); 
            Grid.SetColumn(titleBlock, 0);
            Grid.SetColumnSpan(titleBlock, 3);
            Grid.SetRow(ratingControl, 1); 
            Grid.SetColumn(ratingControl, 0);
            Grid.SetRow(distanceBlock, 1); 
            Grid.SetColumn(distanceBlock, 2);

            root.Children.Add(titleBlock);
            root.Children.Add(ratingControl);
            root.Children.Add(distanceBlock);

            return root;
        }
    }
}
