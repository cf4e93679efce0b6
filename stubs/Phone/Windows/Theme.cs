// Stand-in for the phone platform: the phone's theme resources (dark theme, blue accent) that XAML and code look up by key.
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows
{
    internal static class PhoneTheme
    {
        internal static readonly ResourceDictionary Resources = Build();

        static ResourceDictionary Build()
        {
            var d = new ResourceDictionary();
            void Color(string name, Media.Color c) { d[name + "Color"] = c; d[name + "Brush"] = new SolidColorBrush(c); }
            Color("PhoneForeground", Colors.White);
            Color("PhoneBackground", Colors.Black);
            Color("PhoneContrastForeground", Colors.Black);
            Color("PhoneContrastBackground", Colors.White);
            Color("PhoneAccent", Media.Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
            Color("PhoneChrome", Media.Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
            Color("PhoneSubtle", Media.Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF));
            Color("PhoneDisabled", Media.Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF));
            Color("PhoneBorder", Media.Color.FromArgb(0xBF, 0xFF, 0xFF, 0xFF));
            Color("PhoneSemitransparent", Media.Color.FromArgb(0xAA, 0x00, 0x00, 0x00));
            Color("PhoneTextBox", Media.Color.FromArgb(0xBF, 0xFF, 0xFF, 0xFF));
            d["PhoneDarkThemeOpacity"] = 1.0;
            d["PhoneLightThemeOpacity"] = 0.0;
            d["PhoneDarkThemeVisibility"] = Visibility.Visible;
            d["PhoneLightThemeVisibility"] = Visibility.Collapsed;
            d["PhoneFontSizeSmall"] = 18.667;
            d["PhoneFontSizeNormal"] = 20.0;
            d["PhoneFontSizeMedium"] = 22.667;
            d["PhoneFontSizeMediumLarge"] = 25.333;
            d["PhoneFontSizeLarge"] = 32.0;
            d["PhoneFontSizeExtraLarge"] = 42.667;
            d["PhoneFontSizeExtraExtraLarge"] = 72.0;
            d["PhoneFontSizeHuge"] = 186.667;
            foreach (var f in new[] { "Normal", "Light", "SemiLight", "SemiBold", "Bold" })
                d["PhoneFontFamily" + f] = new FontFamily(f == "Normal" ? "Segoe WP" : "Segoe WP " + f);
            d["PhoneHorizontalMargin"] = new Thickness(12, 0, 12, 0);
            d["PhoneVerticalMargin"] = new Thickness(0, 12, 0, 12);
            d["PhoneMargin"] = new Thickness(12);
            d["PhoneTouchTargetOverhang"] = new Thickness(12);
            d["PhoneBorderThickness"] = new Thickness(3);

            Style Text(string key, Style basedOn, string family, string size, string brush)
            {
                var s = new Style(typeof(TextBlock)) { BasedOn = basedOn };
                if (family != null) s.Setters.Add(new Setter(TextBlock.FontFamilyProperty, d["PhoneFontFamily" + family]));
                if (size != null) s.Setters.Add(new Setter(TextBlock.FontSizeProperty, d["PhoneFontSize" + size]));
                if (brush != null) s.Setters.Add(new Setter(TextBlock.ForegroundProperty, d["Phone" + brush + "Brush"]));
                d[key] = s;
                return s;
            }
            var baseStyle = Text("PhoneTextBlockBase", null, "Normal", "Normal", "Foreground");
            baseStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, d["PhoneHorizontalMargin"]));
            Text("PhoneTextNormalStyle", baseStyle, null, null, null);
            Text("PhoneTextTitle1Style", baseStyle, "SemiLight", "ExtraExtraLarge", null);
            Text("PhoneTextTitle2Style", baseStyle, "SemiLight", "Large", null);
            Text("PhoneTextTitle3Style", baseStyle, null, "Medium", null);
            Text("PhoneTextLargeStyle", baseStyle, "SemiLight", "Large", null);
            Text("PhoneTextExtraLargeStyle", baseStyle, "SemiLight", "ExtraLarge", null);
            Text("PhoneTextGroupHeaderStyle", baseStyle, "SemiLight", "Large", "Subtle");
            Text("PhoneTextSmallStyle", baseStyle, null, "Small", "Subtle");
            Text("PhoneTextSubtleStyle", baseStyle, null, null, "Subtle");
            Text("PhoneTextAccentStyle", baseStyle, "SemiBold", null, "Accent");
            return d;
        }
    }
}
