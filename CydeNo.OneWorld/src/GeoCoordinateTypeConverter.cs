/*
 * Turns a string of the form "latitude,longitude" into a GeoCoordinate. A null, non-string or
 * empty value yields a default GeoCoordinate instead of an error.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;

namespace CydeNo.OneWorld
{
    public class GeoCoordinateTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var geocoord = new GeoCoordinate();
            var geovalue = value as string;

            if (!string.IsNullOrEmpty(geovalue) && geovalue.Length > 0)
            {
                var values = geovalue.Split(new[]
                        { 
                            ',', 
                        });

                // Exactly one comma is allowed. "52.5,13.4" splits into two parts, while "1" or
                // "1,2,3" throws here. Non-numeric text makes Double.Parse throw a
                // FormatException, and a latitude outside -90..90 makes the GeoCoordinate setter
                // throw.
                if (values.Length != 2)
                {
                    throw new ArgumentException("Invalid coordinate specified.");
                }

                // The comma separates latitude and longitude, so the decimals are always dots:
                // parsed with the invariant culture whatever the device's culture.
                geocoord.Latitude = Double.Parse(values[0], CultureInfo.InvariantCulture);
                geocoord.Longitude = Double.Parse(values[1], CultureInfo.InvariantCulture);
            }

            return geocoord;
        }
    }
}
