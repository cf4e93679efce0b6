/*
 * Shows a number and a unit as a row of character images loaded from png files, one image per
 * character. CharacterContainer holds the digit images followed by one unit image as its last
 * child. Setting ValueText or UnitText calls SetValue or SetUnit, which reuse, hide or insert
 * images but never remove them. Image sources are cached per instance by their text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
namespace Drive.Controls
{
    public partial class OutlinedTextBlock : UserControl
    {
        private const string imageLocation = "/Assets/Images/BillboardBanner";
        private Dictionary<string, ImageSource> ImageCache { get; set; }

        public static DependencyProperty ValueTextProperty =
            DependencyProperty.Register("ValueText", typeof(string),
            typeof(OutlinedTextBlock),
            new PropertyMetadata(null, OnValueTextChanged));

        public static DependencyProperty UnitTextProperty =
            DependencyProperty.Register("UnitText", typeof(string),
            typeof(OutlinedTextBlock),
            new PropertyMetadata(null, OnUnitTextChanged));

        public string ValueText
        {
            get { return GetValue(ValueTextProperty) as string; }
            set { SetValue(ValueTextProperty, value); }
        }

        public string UnitText
        {
            get { return GetValue(UnitTextProperty) as string; }
            set { SetValue(UnitTextProperty, value); }
        }

        private static void OnValueTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var c = d as OutlinedTextBlock;
            var newText = args.NewValue as string;
            // Null becomes an empty string, which collapses every digit image and leaves the unit.
            c.SetValue(newText ?? string.Empty);
        }

        private static void OnUnitTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var c = d as OutlinedTextBlock;
            var newText = args.NewValue as string;
            c.SetUnit(newText);
        }

        public OutlinedTextBlock()
        {
            InitializeComponent();
            ImageCache = new Dictionary<string, ImageSource>();
            // This first image becomes the unit slot, which stays last because digits are inserted
            // before it.
            var image = GetImage();
            image.Margin = new Thickness(0,0,0,0);
            CharacterContainer.Children.Add(image);
        }
        public void SetValue(string text)
        {
            var numElements = CharacterContainer.Children.Count; // don't count the unit element
            // A positive value means spare digit slots and a negative one means too few. With
            // three children (two digits plus the unit) and "123", the value is −1, so one image
            // is inserted before the unit.
            var imageDifference = numElements - 1 - text.Length;
            int offsetToPlaceNewNumbers = 0;

            if (imageDifference < 0)
            {
                for (int i = 0; i > imageDifference; i--)
                {
                    // Each insert goes at the same index, just before the unit, which pushes the
                    // images inserted earlier to the left.
                    CharacterContainer.Children.Insert(numElements - 1, GetImage());
                }
            }
            else if (imageDifference > 0)
            {
                for (int i = 0; i < imageDifference; i++)
                {
                    // Leading slots are hidden, not removed, so the digits stay right-aligned next
                    // to the unit. With four children and "5", slots 0 and 1 are collapsed and the
                    // digit goes into slot 2.
                    CharacterContainer.Children[i].Visibility = Visibility.Collapsed;
                }
                offsetToPlaceNewNumbers = imageDifference;
            }

            for (int i = offsetToPlaceNewNumbers; i < offsetToPlaceNewNumbers + text.Length; i++)
            {
                var image = CharacterContainer.Children[i] as Image;
                image.Source = GetImageSource(text[i - offsetToPlaceNewNumbers]);
                image.Visibility = Visibility.Visible;
            }
        }

        public void SetUnit(string text)
        {
            var numElements = CharacterContainer.Children.Count;
            var image = CharacterContainer.Children[numElements - 1] as Image;
            image.Source = GetImageSource(text);
            image.Visibility = Visibility.Visible;
        }

        private ImageSource GetImageSource(char character)
        {
            var charater = character.ToString();
            return GetImageSource(charater);
        }
        private Image GetImage()
        {
            return new Image { Visibility = Visibility.Collapsed, VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Margin = new Thickness(0,0,0,0), Height = 30 };
        }

        private ImageSource GetImageSource(string text)
        {
            if (!ImageCache.ContainsKey(text))
            {
                // A key of "7" loads imageLocation/7.png as a relative URI.
                var location = imageLocation + "/" + text + ".png";
                ImageCache[text] = new BitmapImage(new Uri(location, UriKind.Relative));
            }
            return ImageCache[text];
        }
    }
}
