/*
 * Shortens a string so that it fits the width of a given TextBlock, by measuring it in that block.
 * Convert takes the block and the available width from the TruncateArgs parameter. GetMaxWidth
 * removes the block's horizontal margins from that width. GetEllidedText then writes trial strings
 * into the block and reads ActualWidth, dropping one character at a time until the text fits. The
 * block's Text is changed as a side effect of converting.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

using CydeNo.Annotations;
using CydeNo.OneWorld;
using CydeNo.Search;
using CydeNo.DeviceAPI;
using CydeNo.UIComponents.Controls;
using CydeNo.UIProcess.Commands;
using System.Diagnostics.CodeAnalysis;
using CydeNo.DeviceAPI.NetworkInformation;
using ScbeLib;
using System.Windows.Data;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.ExpCompHeaders;

namespace CydeNo.UIProcess.Converters
{
    public class TextTruncationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a direct cast, so a parameter of any other type throws InvalidCastException.
            TruncationBehavior.TruncateArgs truncateArgs = (TruncationBehavior.TruncateArgs)parameter;

            string result = value as string;
            if (!string.IsNullOrEmpty(result) && truncateArgs.Block != null)
            {
                result = GetEllidedText(result, truncateArgs.Block, GetMaxWidth(truncateArgs.AvailableSize.Width, truncateArgs.Block));
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        private static double GetMaxWidth(double newWidth, TextBlock targetTextBlock)
        {
            if (targetTextBlock != null)
            {
                // For example, a width of 300 with margins of 10 and 10 gives 280. If the margins
                // use up the whole width, the raw width is returned.
                double tmpWidth = newWidth - (targetTextBlock.Margin.Left + targetTextBlock.Margin.Right);
                if (tmpWidth > 0.0)
                    return tmpWidth;
            }
            return newWidth;
        }

        private string GetEllidedText(string text, TextBlock textBlock, double maxWidth)
        {
            // An infinite or NaN width means the layout is unconstrained, so the text is returned
            // unchanged.
            if (Double.IsInfinity(maxWidth) || Double.IsNaN(maxWidth)
                || string.IsNullOrEmpty(text) || textBlock == null)
            {
                return text;
            }

            // Text that starts with a quote character has every ” and " removed. It is then
            // wrapped in ” on both sides for measuring and in the result.
            var toQuote = text[0] == '”' || text[0] == '"';

            if (toQuote)
            {
                text = text.Replace("”", string.Empty);
                text = text.Replace("\"", string.Empty);
            }

            textBlock.Text = toQuote ? string.Format("”{0}”", text) : text;

            var prevWidth = textBlock.ActualWidth;
            var toEnlipse = prevWidth > maxWidth;

            // Each pass drops the last character and measures the shorter text with the ellipsis
            // and quotes included, so their width counts. At least one character is always kept.
            // For example, "Hello" tries "Hell…", then "Hel…", until it fits.
            while (prevWidth > maxWidth && text.Length > 1)
            {
                text = text.Substring(0, text.Length - 1);

                var newText = text;
                newText = toEnlipse ? string.Format("{0}…", newText) : newText;
                textBlock.Text = toQuote ? string.Format("”{0}”", newText) : newText;

                prevWidth = textBlock.ActualWidth;
            }
            // The ellipsis is added only when the first measurement was too wide. It is added even
            // if the loop stopped at one character without fitting.
            text = toEnlipse ? string.Format("{0}…", text) : text;
            text = toQuote ? string.Format("”{0}”", text) : text;

            return text;
        }
    }
}
