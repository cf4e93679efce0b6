/*
 * Parses an "x,y" string into a Point using the invariant culture. A null, non-string or empty
 * value gives Point(0,0).
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace CydeNo.OneWorld
{
    public class PointTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var point = new Point();
            var strValue = value as string;

            if (!string.IsNullOrEmpty(strValue) && strValue.Length > 0)
            {
                var values = strValue.Split(new[]
                        { 
                            ',', 
                        });

                // "10.5,20" gives X 10.5 and Y 20, while "10" or "10,20,30" throws. Double.Parse
                // accepts surrounding spaces, so "10, 20" also works.
                if (values.Length != 2)
                {
                    throw new ArgumentException("Invalid point specified.");
                }

                // The comma separates x and y, so the decimals are always dots: parsed with the
                // invariant culture whatever the device's culture.
                point.X = Double.Parse(values[0], CultureInfo.InvariantCulture);
                point.Y = Double.Parse(values[1], CultureInfo.InvariantCulture);
            }

            return point;
        }
    }
}
