/*
 * Shows an image picked from a dark or light icon folder according to the phone's current theme.
 * Setting ThemedSource to a file name builds the path through GetThemedImagePath, which other
 * classes also call directly, and loads it as a bitmap into the hosted Image.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone;

namespace CydeNo.OneWorld
{
    internal class ThemedImage : ContentControl
    {
        /// <summary>
        /// The first placeholder is "dark" or "light" and the second is the file name. For example,
        /// "x.png" under a dark theme becomes /CydeNo.OneWorld;component/Images/icons/dark/x.png.
        /// </summary>
        private const string IconsLocation = "/CydeNo.OneWorld;component/Images/icons/{0}/{1}";

        public static readonly DependencyProperty ThemedSourceProperty = DependencyProperty.Register(
            "ThemedSource", typeof(string), typeof(ThemedImage), new PropertyMetadata(OnIconChanged));

        public ThemedImage()
        {
            Content = new Image();
        }

        public string ThemedSource
        {
            get { return (string)GetValue(ThemedSourceProperty); }
            set { SetValue(ThemedSourceProperty, value); }
        }

        public static string GetThemedImagePath(string fileName)
        {
            // The theme counts as dark when the PhoneDarkThemeOpacity resource is above zero. The
            // resource must exist and hold a double, or the cast throws.
            var darkTheme = (double)Application.Current.Resources["PhoneDarkThemeOpacity"] > 0;

            return string.Format(CultureInfo.InvariantCulture, IconsLocation, darkTheme ? "dark" : "light", fileName);
        }

        private static void OnIconChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var themedImage = sender as ThemedImage;
            var themedSource = args.NewValue as string;

            // A null or empty source leaves the current image unchanged.
            if (themedImage == null || string.IsNullOrEmpty(themedSource))
            {
                return;
            }

            // Recreates the Image if Content was replaced with something else.
            var image = themedImage.Content as Image;

            if (image == null)
            {
                image = new Image();

                themedImage.Content = image;
            }

            // The path is resolved only when the source changes, so a later theme switch does not
            // reload an image that is already set.
            image.Source = new BitmapImage(new Uri(GetThemedImagePath(themedSource), UriKind.RelativeOrAbsolute));
        }
    }
}
