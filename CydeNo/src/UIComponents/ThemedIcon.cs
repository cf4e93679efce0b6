/*
 * Shows an icon image whose file is picked from a "dark" or "light" folder to match the phone
 * theme. The constructor builds an Image and binds its Source and Stretch to this control's own
 * IconSourcePath and Stretch properties. Assigning IconName runs OnIconChanged, which reads the
 * theme, applies ReverseTheme and writes the resulting path to IconSourcePath, so the image
 * updates through the binding. ReverseTheme has no change callback, so it must be set before
 * IconName to affect the path.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CydeNo.UIComponents
{
    public class ThemedIcon : ContentControl
    {
        /// <summary>
        /// Placeholder {0} takes the theme folder name ("dark" or "light") and {1} the icon file
        /// name.
        /// </summary>
        const string IconsLocation = "/CydeNo;component/Images/icons/{0}/{1}";
        private readonly Image rootImage;
        public ThemedIcon()
        {
            rootImage = new Image();
            // Source = this binds to the control's own properties whatever the inherited
            // DataContext is.
            Binding pathBinding = new Binding("IconSourcePath") { Source = this };
            Binding stretchBinding = new Binding("Stretch") { Source = this };
            rootImage.SetBinding(Image.SourceProperty, pathBinding);
            rootImage.SetBinding(Image.StretchProperty, stretchBinding);
            this.Content = rootImage;
        }

        /// <summary>
        /// The callback runs only when IconName changes, so the default name alone does not set
        /// IconSourcePath.
        /// </summary>
        public static readonly DependencyProperty IconNameProperty =
            DependencyProperty.Register("IconName",
            typeof(string),
            typeof(ThemedIcon),
            new PropertyMetadata("appbar.new.rest.png", OnIconChanged));


        /// <summary>
        /// Stays null, leaving the image empty, until OnIconChanged assigns a path.
        /// </summary>
        public static readonly DependencyProperty IconSourcePathProperty =
            DependencyProperty.Register("IconSourcePath",
            typeof(string),
            typeof(ThemedIcon),
            new PropertyMetadata(null));

        public static readonly DependencyProperty StretchProperty =
                    DependencyProperty.Register("Stretch",
                    typeof(System.Windows.Media.Stretch),
                    typeof(ThemedIcon),
                    new PropertyMetadata(System.Windows.Media.Stretch.Uniform, null));

        public static readonly DependencyProperty ReverseThemeProperty =
                  DependencyProperty.Register("ReverseTheme",
                  typeof(bool),
                  typeof(ThemedIcon),
                  new PropertyMetadata(false, null));

        private static void OnIconChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            ThemedIcon control = sender as ThemedIcon;
            string icon = args.NewValue as string;

            // A null or empty name leaves the previous IconSourcePath in place.
            if (control != null && !string.IsNullOrEmpty(icon))
            {
                // The cast requires the application resource to exist and hold a double; only an
                // exact 1.0 counts as dark.
                bool isDarkTheme = ((double)Application.Current.Resources["PhoneDarkThemeOpacity"]) == 1.0;
                if (control.ReverseTheme)
                    isDarkTheme = !isDarkTheme;

                // For example, "appbar.send.rest.png" in the dark theme gives
                // "/CydeNo;component/Images/icons/dark/appbar.send.rest.png".
                string iconSource = string.Format(CultureInfo.InvariantCulture, IconsLocation, isDarkTheme ? "dark" : "light", icon);
                control.IconSourcePath = iconSource;
            }
        }

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        public string IconSourcePath
        {
            get { return (string)GetValue(IconSourcePathProperty); }
            set { SetValue(IconSourcePathProperty, value); }
        }

        public System.Windows.Media.Stretch Stretch
        {
            get { return (System.Windows.Media.Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public bool ReverseTheme
        {
            get { return (bool)GetValue(ReverseThemeProperty); }
            set { SetValue(ReverseThemeProperty, value); }
        }
    }
}
