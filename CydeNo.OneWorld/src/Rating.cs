/*
 * Draws a five-star rating: a grey row of stars lies under a matching row in the foreground color,
 * and the top row is clipped to a width proportional to RateValue so fractional ratings show
 * partial stars. The RateValue and StarFrontBrush change callbacks both act on the frontLayer grid
 * built in the constructor, and a Viewbox scales the whole drawing to its space.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;

namespace CydeNo.OneWorld
{
    public class Rating : UserControl
    {
        public static readonly DependencyProperty RateValueProperty =
            DependencyProperty.Register("RateValue", typeof(double), typeof(Rating),
            new PropertyMetadata((double)0, RateChanged));

        public double RateValue
        {
            get { return (double)GetValue(RateValueProperty); }
            set { SetValue(RateValueProperty, value); }
        }

        public static readonly DependencyProperty StarFrontBrushProperty =
            DependencyProperty.Register("StarFrontBrush", typeof(System.Windows.Media.Brush), typeof(Rating),
            new PropertyMetadata(BrushChanged));

        public System.Windows.Media.Brush StarFrontBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(StarFrontBrushProperty); }
            set { SetValue(StarFrontBrushProperty, value); }
        }

        /// <summary>
        /// Width of one star in layout units; RateValue is multiplied by it to get the visible
        /// width.
        /// </summary>
        private const double ElementWidth = 32;
        private const int NumStars = 5;

        // Star path
        private const string StarString = "F1M16.0002,-0.000399999999999068L12.2232,11.6246L0.000199999999999534,11.6246L9.8882,18.8096L6.1112,30.4336L16.0002,23.2496L25.8882,30.4336L22.1112,18.8096L32.0002,11.6246L19.7772,11.6246z";

        /// <summary>
        /// Top row of stars, the only layer whose clip and fill change after construction.
        /// </summary>
        private Grid frontLayer;

        public Rating()
        {
            Content = InitializeComponent();
        }

        public static void RateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var rating = sender as Rating;
            if (rating != null)
            {
                double currentRate = (double)args.NewValue;

                if (currentRate > 0)
                {
                    // The clip is in the grid's unscaled units, so 2.5 gives 2.5 × 32 = 80,
                    // showing two full stars and half of the third; five or more shows every star.
                    rating.frontLayer.Clip = new RectangleGeometry()
                    {
                        Rect = new Rect(0, 0, ((double)args.NewValue) * ElementWidth, ElementWidth)
                    };

                }
                else
                {
                    // Zero or negative ratings shrink the clip to zero width, hiding every front
                    // star.
                    rating.frontLayer.Clip = new RectangleGeometry()
                    {
                        Rect = new Rect(0, 0, 0, ElementWidth)
                    };
                }

            }
        }

        public static void BrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var rating = sender as Rating;
            if (rating == null)
            {
                return;
            }

            foreach (Path star in rating.frontLayer.Children)
            {
                // A new value that is not a Brush leaves the stars with no fill.
                star.Fill = args.NewValue as System.Windows.Media.Brush;
            }
        }

        private static Path GeneratePath(string data)
        {
            string path = String.Format("<Path xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Data=\"{0}\"/>", data);

            return XamlReader.Load(path) as Path;
        }

        private static Path GetStar()
        {
            var path = GeneratePath(StarString);

            path.HorizontalAlignment = HorizontalAlignment.Left;
            // Depends on the application resources holding PhoneForegroundColor as a Color.
            path.Fill = new SolidColorBrush((Color)Application.Current.Resources["PhoneForegroundColor"]);

            return path;
        }

        private static Path GetBackgroundStar()
        {
            var r = GetStar();

            r.Fill = new SolidColorBrush(
                Color.FromArgb(255, 128, 128, 128));

            return r;
        }

        /// <summary>
        /// Both grids share the outer grid's single cell, so each front star, in its own Auto-width
        /// column, is drawn exactly over its grey twin.
        /// </summary>
        private UIElement InitializeComponent()
        {
            var result = new Grid() { };
            var backLayer = new Grid();
            frontLayer = new Grid();

            for (int i = 0; i < NumStars; i++)
            {
                frontLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                backLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                var backgroundStar = GetBackgroundStar();
                var frontStar = GetStar();
                Grid.SetColumn(backgroundStar, i);
                Grid.SetColumn(frontStar, i);
                backLayer.Children.Add(backgroundStar);
                frontLayer.Children.Add(frontStar);
            }

            result.Children.Add(backLayer);
            result.Children.Add(frontLayer);

            return new Viewbox()
            {
                Child = result
            };
        }
    }
}
