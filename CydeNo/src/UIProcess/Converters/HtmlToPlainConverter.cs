/*
 * Turns an HTML fragment into display text and can shorten it and close it with a quote mark.
 * Convert turns br tags into newlines, strips the remaining tags and decodes entities. It then
 * applies the converter parameter, which has the form "N", "N-c" or "N-x-q". N is a limit; "c" as
 * the second part means characters, anything else means words. "q" as the third part adds a
 * closing quote.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Net;

using CydeNo.Annotations;
using CydeNo.DeviceAPI;
using CydeNo.Localization;
using CydeNo.OneWorld;
using CydeNo.Search;
using CydeNo.UIComponents.Controls;
using CydeNo.UIProcess.Commands;
using System.Diagnostics.CodeAnalysis;
using CydeNo.DeviceAPI.NetworkInformation;
using CydeNo.UIComponents.Helper;
using ScbeLib;
using System.Windows.Data;

namespace CydeNo.UIProcess.Converters
{
    public class HtmlToPlainConverter : IValueConverter
    {
        /// <summary>
        /// Both templates add only a closing quote; the elided one puts an ellipsis before it.
        /// </summary>
        private const string QuoteTemplate = "{0}”";
        private const string QuoteEllideTemplate = "{0}…”";
        private static readonly Regex NewLineRegex;
        private static readonly Regex TagRegex;

        static HtmlToPlainConverter()
        {
            // Both patterns are case-sensitive, so only lower-case tag names match. This pattern
            // accepts "<br>", "<br/>", "<br />" and "<br >".
            NewLineRegex = new Regex("<br\\s?/?>", RegexOptions.Compiled);
            TagRegex = new Regex("<\\/?([a-z][a-z0-9]*)[^>]*?(\\/?)>", RegexOptions.Compiled);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            var destructuringParameters = parameter as string;
            var resultingText = string.Empty;

            if (!string.IsNullOrEmpty(text))
            {
                resultingText = text;
                // Line breaks must be replaced before TagRegex runs, because TagRegex would
                // otherwise delete the br tags as well.
                resultingText = NewLineRegex.Replace(resultingText, Environment.NewLine);
                resultingText = TagRegex.Replace(resultingText, string.Empty);
                // Entities are decoded last, so an encoded "&lt;b&gt;" becomes visible text
                // instead of being stripped as a tag.
                resultingText = HttpUtility.HtmlDecode(resultingText);

                if (!string.IsNullOrEmpty(destructuringParameters))
                {
                    var parts = destructuringParameters.Split('-');

                    int maxLength;
                    // If the first part is not an integer, the text is neither shortened nor
                    // quoted.
                    if (parts.Length > 0 && int.TryParse(parts[0], out maxLength))
                    {
                        var ellideFlag = false;

                        // Character mode backs off to the last space. For example, "hello world
                        // again" with "10-c" is cut to "hello worl" and then to "hello". A cut
                        // that ends on a space, or that contains no space, is kept as it is.
                        if (parts.Length > 1 && parts[1] == "c")
                        {
                            ellideFlag = resultingText.Length > maxLength;
                            if (ellideFlag)
                            {
                                resultingText = resultingText.Substring(0, maxLength);
                                if (resultingText[resultingText.Length - 1] != ' ' && resultingText.LastIndexOf(' ') != -1)
                                {
                                    resultingText = resultingText.Substring(0, resultingText.LastIndexOf(' '));
                                }
                            }
                        }
                        else
                        {
                            // Word mode splits on single spaces, so double spaces produce empty
                            // words that count toward the limit. For example, "a b c d" with
                            // "2-w-q" gives "a b…”".
                            maxLength = Math.Abs(maxLength);
                            var words = resultingText.Split(' ');
                            ellideFlag = words.Length > maxLength;
                            resultingText = string.Join(" ", words.Take(maxLength));
                        }

                        if (parts.Length > 2 && parts[2] == "q")
                        {
                            resultingText = string.Format(culture, ellideFlag ? QuoteEllideTemplate : QuoteTemplate, resultingText);
                        }
                    }
                }
            }

            return resultingText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
