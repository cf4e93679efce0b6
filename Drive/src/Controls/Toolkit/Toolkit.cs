using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Drive.Controls.Toolkit
{
    /// <summary>
    /// Reads lengths as pixel doubles from numbers, "Auto" (NaN) or strings with a px, in, cm or pt
    /// suffix. For example, "2in" becomes 192.
    /// </summary>
    public class LengthConverter : System.ComponentModel.TypeConverter
    {
        /// <summary>
        /// Initializes a new instance of the LengthConverter class.
        /// </summary>
        public LengthConverter()
        {
        }

        /// <summary>
        /// Gets whether or not this class can convert from a given type.
        /// </summary>
        /// <param name="typeDescriptorContext">The ITypeDescriptorContext for this call.</param>
        /// <param name="sourceType">The Type being queried for support.</param>
        /// <returns>True if the converter supports the specified type, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">
        /// sourceType is null.
        /// </exception>
        public override bool CanConvertFrom(ITypeDescriptorContext typeDescriptorContext, Type sourceType)
        {
            // Types not listed here, such as Byte, SByte, Char or Boolean, report false.
            switch (Type.GetTypeCode(sourceType))
            {
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                case TypeCode.String:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the arguments.
        /// </summary>
        /// <param name="typeDescriptorContext">The ITypeDescriptorContext for this call.</param>
        /// <param name="cultureInfo">A CultureInfo object.  If null the CultureInfo will be assumed from the current culture settings.</param>
        /// <param name="source">The object to convert.</param>
        /// <returns>An Object that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">
        /// The conversion cannot be performed.
        /// </exception>
        public override object ConvertFrom(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, object source)
        {
            if (source == null)
            {
                throw new NotSupportedException("Cannot convert");
            }

            string text = source as string;

            if (text != null)
            {
                // "Auto" is matched in any letter case and becomes NaN. ConvertTo writes NaN back
                // as "Auto".
                if (string.Compare(text, "Auto", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return Double.NaN;
                }
                else
                {
                    string valueText = text;
                    double conversion = 1.0;

                    // The suffix match is ordinal and case-sensitive, so "2IN" keeps its suffix
                    // and fails to parse. No key ends another key, so the first match is the only
                    // match. Text with no suffix keeps the factor 1.
                    foreach (var units in UnitToPixelConversions)
                    {
                        if (valueText.EndsWith(units.Key, StringComparison.Ordinal))
                        {
                            conversion = units.Value;
                            valueText = text.Substring(0, valueText.Length - units.Key.Length);
                            break;
                        }
                    }

                    try
                    {
                        // "2.54cm" gives 2.54 × 37.795… = 96, and "12pt" gives 16. The decimal
                        // separator follows cultureInfo, or the current culture when it is null.
                        return conversion * Convert.ToDouble(valueText, cultureInfo);
                    }
                    catch (FormatException)
                    {
                        // Only FormatException is rethrown with this message. Other parse
                        // exceptions, such as OverflowException, pass through unchanged.
                        throw new FormatException("Cannot convert");
                    }
                }
            }

            // Non-string sources are not scaled; their number is taken as pixels.
            return Convert.ToDouble(source, cultureInfo);
        }

        /// <summary>
        /// Gets whether or not this class can convert to a given type.
        /// </summary>
        /// <param name="typeDescriptorContext">The ITypeDescriptorContext for this call.</param>
        /// <param name="destinationType">The Type being queried for support.</param>
        /// <returns>True if the converter supports the specified type, false otherwise.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext typeDescriptorContext, Type destinationType)
        {
            return TypeConverters.CanConvertTo<double>(destinationType);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the arguments.
        /// </summary>
        /// <param name="typeDescriptorContext">The ITypeDescriptorContext for this call.</param>
        /// <param name="cultureInfo">A CultureInfo object.  If null the CultureInfo will be assumed from the current culture settings.</param>
        /// <param name="value">The object to convert.</param>
        /// <param name="destinationType">The type to convert to.</param>
        /// <returns>An Object that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">
        /// The conversion cannot be performed.
        /// </exception>
        public override object ConvertTo(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, object value, Type destinationType)
        {
            if (value is double)
            {
                double length = (double)value;
                if (destinationType == typeof(string))
                {
                    // Finite values are written with the given culture.
                    if (!length.IsNaN())
                    {
                        return Convert.ToString(length, cultureInfo);
                    }
                    return "Auto";
                }
            }

            // Non-double values, and destinations other than string, go through the shared
            // fallback.
            return TypeConverters.ConvertTo(this, value, destinationType);
        }

        /// <summary>
        /// Factors to pixels at 96 per inch: cm is 96 / 2.54 and pt is 96 / 72.
        /// </summary>
        private static Dictionary<string, double> UnitToPixelConversions = new Dictionary<string, double>()
        {
            { "px", 1.00 },
            { "in", 96.00 },
            { "cm", 37.795275590551178 },
            { "pt", 4.0 / 3.0 },
        };
    }

    internal static class NumericExtensions
    {
        /// <summary>
        /// Determine if a number is ±Nan
        /// </summary>
        /// <param name="value">Value being assigned</param>
        /// <returns>Is the value NaN.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1807:AvoidUnusedInstances", Justification = "NanUnion is not unused, it provides type-punning and changes to this structure will affect this function")]
        public static bool IsNaN(this double value)
        {
            NanUnion t = new NanUnion();
            t.FloatingValue = value;

            // The exponent mask also takes the sign bit, so both signs are compared below.
            // All-ones exponent bits with a nonzero mantissa mean NaN. Infinity has a zero
            // mantissa and gives false.
            ulong exp = t.IntegerValue & 0xfff0000000000000;
            ulong man = t.IntegerValue & 0x000fffffffffffff;

            if ((exp == 0x7ff0000000000000 || exp == 0xfff0000000000000) && (man != 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if left is greater than right, given error bounds
        /// </summary>
        /// <param name="left">the value on the left</param>
        /// <param name="right">the value on the right</param>
        /// <returns>true if left is greater than right</returns>
        public static bool IsGreaterThan(double left, double right)
        {
            // Left must exceed right by more than the AreClose tolerance, not just by rounding
            // noise.
            return (left > right) && !AreClose(left, right);
        }

        /// <summary>
        /// Checks to see if two values are equal, given error bounds
        /// </summary>
        /// <param name="left">the first value to check equality for</param>
        /// <param name="right">the second value to check equality for</param>
        /// <returns>true if the values are equal to each other</returns>
        public static bool AreClose(double left, double right)
        {
            // In case they are Infinities (then epsilon check does not work)
            if (left == right)
            {
                // Exact equality catches equal infinities, whose difference would be NaN and fail
                // the range test.
                return true;
            }

            // This computes (|X-Y| / (|X|+|Y|+10.0)) < DBL_EPSILON
            double eps = (Math.Abs(left) + Math.Abs(right) + 10.0) * 2.2204460492503131e-016;
            // The +10 keeps the tolerance nonzero near zero. For 0 and 1e-16, eps is about
            // 2.2e-15, so the two count as close.
            double delta = left - right;
            return (-eps < delta) && (eps > delta);
        }

        /// <summary>
        /// Both fields share offset 0, so writing the double and reading the ulong yields its raw
        /// bits.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct NanUnion
        {
            [FieldOffset(0), SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "NanUnion is a type-punning structure, and there are cases where these fields individually are not used")]
            internal double FloatingValue;
            [FieldOffset(0)]
            internal ulong IntegerValue;
        }
    }
    internal static class TypeConverters
    {
        internal static bool CanConvertTo<T>(Type destinationType)
        {
            if (destinationType == null)
            {
                throw new System.ArgumentNullException("destinationType");
            }
            // String is always accepted. Otherwise the destination must be able to hold a T, such
            // as double or object.
            return (destinationType == typeof(string)) || destinationType.IsAssignableFrom(typeof(T));
        }

        internal static object ConvertTo(TypeConverter converter, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new System.ArgumentNullException("destinationType");
            }
            // Null becomes null for reference types. For value types it falls through and throws.
            if (value == null && !destinationType.IsValueType)
            {
                return null;
            }

            // Common case
            if (value != null && destinationType.IsAssignableFrom(value.GetType()))
            {
                // A value the destination can already hold is returned as is.
                return value;
            }

            throw new NotSupportedException("Cannot convert");
        }
    }
}
