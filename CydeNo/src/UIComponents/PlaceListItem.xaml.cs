/*
 * Builds, in code and without XAML, a three-row list entry for a SearchResult: the title and icon,
 * then the address and distance, then the rating. The root grid's DataContext is the control
 * itself, so every binding path starts from its own properties, such as "SearchItem.PlaceTitle".
 * While the control is loaded, it listens to the item's PropertyChanged event and redraws the icon
 * and rating through UpdateIconAndRating. That method skips the work when a hash of the rating and
 * favorite data is unchanged. Unloading the control drops the subscription.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using CydeNo.OneWorld;
using CydeNo.OneWorld.Data;
using CydeNo.OneWorld.ImageService.Transforms;
using CydeNo.OneWorld.ImageService;
using CydeNo.Services.Entities.Place;
using CydeNo.Services;
using CydeNo.UIProcess.Converters;
using CydeNo.UIProcess;

namespace CydeNo.UIComponents
{
    public class PlaceListItem : UserControl
    {
        /// <summary>
        /// Limits for the icon cell; the width works out to 46 + 56 = 102.
        /// </summary>
        public const double VGAListItemHeight = 48;
        public const double VGAListItemWidth = 46 + 56;

        /// <summary>
        /// Changes run OnSearchItemChanged, which moves the PropertyChanged subscription to the new
        /// item and refreshes the icon and rating.
        /// </summary>
        public static readonly DependencyProperty SearchItemProperty =
            DependencyProperty.Register("SearchItem", typeof(SearchResult), typeof(PlaceListItem), new PropertyMetadata(OnSearchItemChanged));

        /// <summary>
        /// Defaults to true and has no change callback; it only drives the distance block's
        /// Visibility binding.
        /// </summary>
        public static readonly DependencyProperty ShowDistanceProperty =
            DependencyProperty.Register("ShowDistance", typeof(bool), typeof(PlaceListItem), new PropertyMetadata(true, null));

        /// <summary>
        /// Defaults to true; it drives the rating row's Visibility binding and is also checked in
        /// UpdateIconAndRating.
        /// </summary>
        public static readonly DependencyProperty ShowRatingProperty =
            DependencyProperty.Register("ShowRating", typeof(bool), typeof(PlaceListItem), new PropertyMetadata(true, null));

        /// <summary>
        /// Created in CreateSecondLine, but its Text binding is attached only in
        /// OnPlaceListItemLoaded.
        /// </summary>
        private TextBlock distanceBlock;
        /// <summary>
        /// The last hash from GetIconRatingHashCode that led to a redraw; it starts at -1.
        /// </summary>
        private int previousHashCode = -1;

        /// <summary>
        /// Set by Loaded and cleared by Unloaded. OnSearchItemChanged subscribes to a new item only
        /// while this is true; an item assigned before loading is subscribed in
        /// OnPlaceListItemLoaded instead.
        /// </summary>
        private bool isLoaded;

        public PlaceListItem()
        {
            PlaceListItemRoot = new Grid
            {
                Margin = new Thickness(0, 0, 0, 38)
            };

            int i;
            // Three auto-height rows, one for each line built below.
            for (i = 0; i < 3; i++)
            {
                PlaceListItemRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            }

            var firstline = CreateFirstLine();
            PlaceListItemRoot.Children.Add(firstline);
            Grid.SetRow(firstline, 0);

            var secondLine = CreateSecondLine();
            PlaceListItemRoot.Children.Add(secondLine);
            Grid.SetRow(secondLine, 1);

            var thirdLine = CreateThirdLine();
            PlaceListItemRoot.Children.Add(thirdLine);
            Grid.SetRow(thirdLine, 2);

            Content = PlaceListItemRoot;
            // This makes paths like "SearchItem.Distance" and "ShowRating" resolve against this
            // control.
            PlaceListItemRoot.DataContext = this;

            Loaded += OnPlaceListItemLoaded;
            Unloaded += OnPlaceListItemUnloaded;

            var favoriteIdBinding = new Binding("FavoriteId")
            {
                Source = SearchItem
            };
            SetBinding(SearchItemProperty, favoriteIdBinding);
        }

        public Grid PlaceListItemRoot
        {
            get;
            set;
        }

        public TextBlock ListItemTitle
        {
            get;
            set;
        }

        public Grid Icon
        {
            get;
            set;
        }

        public Grid Rating
        {
            get;
            set;
        }

        public SearchResult SearchItem
        {
            get { return (SearchResult)GetValue(SearchItemProperty); }
            // The check uses SearchResult.Equals, so assigning an equal item through this setter
            // skips SetValue and OnSearchItemChanged. Bindings and direct SetValue calls do not
            // pass through this setter.
            set
            {
                if (SearchItem != null && SearchItem.Equals(value))
                {
                    return;
                }

                SetValue(SearchItemProperty, value);
            }
        }

        public bool ShowRating
        {
            get { return (bool)GetValue(ShowRatingProperty); }
            set { SetValue(ShowRatingProperty, value); }
        }

        public bool ShowDistance
        {
            get { return (bool)GetValue(ShowDistanceProperty); }
            set { SetValue(ShowDistanceProperty, value); }
        }

        private static void OnSearchItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var p = sender as PlaceListItem;
            if (p == null)
            {
                return;
            }

            var oldItem = args.OldValue as SearchResult;
            if (oldItem != null)
            {
                // Unhooking the old item stops a reused list item from redrawing for an item it no
                // longer shows.
                oldItem.PropertyChanged -= p.OnSearchItemPropertyChanged;
            }

            var newItem = args.NewValue as SearchResult;
            if (newItem != null && p.isLoaded)
            {
                // Removing the handler before adding it keeps a single subscription if it was
                // already attached, because removing a handler that is not attached does nothing.
                newItem.PropertyChanged -= p.OnSearchItemPropertyChanged;
                newItem.PropertyChanged += p.OnSearchItemPropertyChanged;
            }

            // This runs even before loading; the hash check inside decides whether any work is
            // done.
            p.UpdateIconAndRating();
        }

        private void OnPlaceListItemLoaded(object sender, RoutedEventArgs e)
        {
            // TiltEffect tilts only the types in TiltableItems; the IndexOf check stops each
            // loaded instance from adding the type again.
            if (TiltEffect.TiltableItems.IndexOf(typeof(PlaceListItem)) == -1)
            {
                TiltEffect.TiltableItems.Add(typeof(PlaceListItem));
            }

            TiltEffect.SetIsTiltEnabled(this, true);
            isLoaded = true;
            if (SearchItem != null)
            {
                // The same remove-then-add step, which picks up an item assigned before the
                // control was loaded.
                SearchItem.PropertyChanged -= OnSearchItemPropertyChanged;
                SearchItem.PropertyChanged += OnSearchItemPropertyChanged;
            }

            // Icon and rating update
            UpdateIconAndRating();

            // Distance info update (case GPS is not enabled)
            IMapSettings settings = MapService.Current.MapControl.Settings;
            // The converter is built with the map settings read at load time; each load replaces
            // the earlier binding.
            var distanceBinding = new Binding("SearchItem.Distance") { Converter = new DistanceValueConverter(settings) };
            distanceBlock.SetBinding(TextBlock.TextProperty, distanceBinding);
        }

        private void OnSearchItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateIconAndRating();
        }

        /// <summary>
        /// Creates a hash based on the data that triggers the screen update
        /// This is done in order to avoid doing something too often due to ListControl reutilization
        /// </summary>
        /// <returns>The hash code</returns>
        private int GetIconRatingHashCode()
        {
            // Only the rating average, the rating count and FavoriteId feed the sum, so changes to
            // other fields, such as the title, never trigger a redraw. A null SearchItem gives 0.
            int hashCode = 0;

            if (SearchItem != null)
            {
                if(SearchItem.Ratings != null)
                {
                    hashCode += SearchItem.Ratings.Average.GetHashCode();
                    hashCode += SearchItem.Ratings.Count.GetHashCode();
                }
                
                hashCode += SearchItem.FavoriteId.GetHashCode();
            }

            return hashCode;
        }

        private void OnPlaceListItemUnloaded(object sender, RoutedEventArgs e)
        {
            // With this false, later SearchItem changes don't subscribe while the control is off
            // screen.
            isLoaded = false;
            if (SearchItem != null)
            {
                SearchItem.PropertyChanged -= OnSearchItemPropertyChanged;
            }
        }

        /// <summary>
        /// The hash is stored before the await, so a second call made during the icon load with the
        /// same data returns early instead of loading the icon twice.
        /// </summary>
        private async void UpdateIconAndRating()
        {
            var newHashCode = GetIconRatingHashCode();

            if (SearchItem == null || newHashCode.Equals(previousHashCode))
            {
                return;
            }

            previousHashCode = newHashCode;

            if (SearchItem != null)
            {
                try
                {
                    var item = SearchItem;
                    var image = await PlacesIconHelper.GetListIcon(item, new NoTransform(), true);
                    // If SearchItem was replaced while the icon loaded, the icon belongs to the
                    // old item. Returning here drops it and also skips the rating block for this
                    // call.
                    if (!ReferenceEquals(item, SearchItem))
                    {
                        return;
                    }

                    BitmapImage bitImage = image;

                    // A null image leaves the previous icon in place.
                    if (bitImage != null)
                    {
                        Icon.Children.Clear();
                        Icon.Children.Add(new Image()
                        {
                            Source = bitImage,
                            Stretch = Stretch.Uniform
                        });
                    }
                }
                catch(IOException) //For 404 files where the Image instantiation throws
                {

                }

                // A zero or missing average clears any earlier rating.
                if (ShowRating == true && SearchItem.Ratings != null && SearchItem.Ratings.Average > 0)
                {
                    // The grid is cleared before the new Rating is added, so only one rating
                    // control is ever shown.
                    var rating = new Rating { RateValue = SearchItem.Ratings.Average, Width = 100, HorizontalAlignment = HorizontalAlignment.Left };
                    Rating.Children.Clear();
                    Rating.Children.Add(rating);
                }
                else
                {
                    Rating.Children.Clear();
                }
            }

            // Forces a layout pass so the new icon and rating children are measured right away.
            UpdateLayout();
        }

        private Grid CreateFirstLine()
        {
            var firstLine = new Grid
            {
                Margin = new Thickness(12, 0, 0, 0),
            };
            firstLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The fixed second column is 102 wide, the same as the icon's MaxWidth.
            firstLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(VGAListItemWidth) });

            // A LineHeight of 35 with BlockLineHeight stacking and a MaxHeight of 70 limits the
            // title to two lines, with word ellipsis trimming past that.
            ListItemTitle = new TextBlock
            {
                Style = Application.Current.Resources["PhoneTextLargeStyle"] as Style,
                LineHeight = 35,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.WordEllipsis,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                MaxHeight = 70,
                CacheMode = new BitmapCache()
            };
            Grid.SetRow(ListItemTitle, 0);
            ListItemTitle.SetBinding(TextBlock.TextProperty, new Binding("SearchItem.PlaceTitle"));
            firstLine.Children.Add(ListItemTitle);

            // Sits bottom-right in column 1, capped at 102 by 48.
            Icon = new Grid()
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 24, 2),
                MinWidth = 54,
                MaxWidth = VGAListItemWidth,
                MaxHeight = VGAListItemHeight,
                CacheMode = new BitmapCache()
            };
            Grid.SetRow(Icon, 0);
            Grid.SetColumn(Icon, 1);
            firstLine.Children.Add(Icon);

            return firstLine;
        }

        private Grid CreateSecondLine()
        {
            var secondLine = new Grid();
            secondLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            secondLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            var itemPhone = new TextBlock
            {
                Margin = new Thickness(24, 0, 24, 0),
                Style = Application.Current.Resources["PhoneTextNormalStyle"] as Style,
                Foreground = Application.Current.Resources["PhoneSubtleBrush"] as Brush,
                CacheMode = new BitmapCache(),
            };

            // AddressFormatted is passed through HtmlToPlainConverter before it is shown.
            var binding = new Binding("SearchItem.AddressFormatted"){Converter = new HtmlToPlainConverter()};
            
            itemPhone.SetBinding(TextBlock.TextProperty, binding);

            Grid.SetColumn(itemPhone, 0);
            secondLine.Children.Add(itemPhone);
  
            // Only Visibility is bound here; Text is bound in OnPlaceListItemLoaded.
            distanceBlock = new TextBlock
            {
                Margin = new Thickness(0, 0, 24, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = Application.Current.Resources["PhoneTextSubtleStyle"] as Style,
                CacheMode = new BitmapCache()
            };

            // ShowDistance sets the block's Visibility through SetVisibilityConverter.
            var visibilityBinding = new Binding("ShowDistance") { Converter = new SetVisibilityConverter() };
            distanceBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            Grid.SetColumn(distanceBlock, 1);
            secondLine.Children.Add(distanceBlock);

            return secondLine;
        }

        private Grid CreateThirdLine()
        {
            // The third line is the Rating grid itself, stored in the property that
            // UpdateIconAndRating fills.
            Rating = new Grid()
            {
                Margin = new Thickness(24, 4, 24, 4),
                CacheMode = new BitmapCache()
            };

            var visibilityBinding = new Binding("ShowRating") { Converter = new SetVisibilityConverter() };
            Rating.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            return Rating;
        }
    }
}
