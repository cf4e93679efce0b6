/*
 * Turns a string into a ThemeType by member name, for example "Map" becomes ThemeType.Map. An
 * empty or non-string value defaults to Map.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace CydeNo.OneWorld
{
    public class ThemeTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var strTheme = value as string;

            if (!string.IsNullOrEmpty(strTheme))
            {
                // Enum.Parse is case-sensitive here and also accepts numeric strings. An unknown
                // name throws an ArgumentException.
                return Enum.Parse(typeof(ThemeType), strTheme);
            }

            return ThemeType.Map;
        }
    }
}
