/*
 * Turns a format string with numbered placeholders such as {0} and {1} into an ordered list of
 * plain-text and hyperlink spans, so a caller can build inline text with clickable parts.
 * GetSpanList checks that every index up to the hyperlink count appears, splits the text around
 * the placeholders, and uses GetOrder and OrderedHyperlinks to pair each gap with the link its
 * placeholder names. A null format gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Text.RegularExpressions;

namespace CydeNo.UIComponents.Helper
{
    public static class EmbeddedTextHelper
    {
        /// <summary>
        /// Returns an empty list if format is null or any index from 0 to hyperlinks.Count - 1 is
        /// missing from it; otherwise the spans follow the text from left to right.
        /// </summary>
        public static List<TextSpan> GetSpanList(string format, IList<string> hyperlinks)
        {
            var spanList = new List<TextSpan>();
            if (format != null)
            {
                int hyperLinkCount = hyperlinks.Count;
                // True here means the format passes the check, and it stays true only while each
                // index is found.
                bool stringFormatIssues = true;
                for (int ii = 0; ii < hyperLinkCount; ii++)
                {
                    // Check placeholders are well formatted (counter sequence starting with 0)
                    stringFormatIssues &= format.Contains("{" + ii + "}");
                }
                // Checks that every {n} placeholder has a matching replacement
                if (stringFormatIssues)
                {
                    // Splits all format elements in pieces
                    string[] contents = Regex.Split(format, "{\\d}");
                    // Regex.Split and Regex.Matches share one pattern, so the matches line up
                    // one-to-one with the gaps between the split pieces.
                    MatchCollection matches = Regex.Matches(format, "{\\d}");
                    IEnumerable<int> order = GetOrder(matches);
                    // Obtains the links in the order they appear inside the matches (and thus, they will appear in text)
                    IEnumerable<string> orderedHyperlinks = OrderedHyperlinks(order, hyperlinks);
                    // Example: "See {1} and {0}." with links [a, b] splits into "See ", " and ",
                    // "." with order [1, 0], giving Run "See ", Hyperlink b, Run " and ",
                    // Hyperlink a, Run ".".
                    foreach (var content in contents)
                    {
                        if (!string.IsNullOrEmpty(content))
                        {
                            spanList.Add(new TextSpan(TextSpan.SpanType.Run, content));
                        }
                        // After the last piece no links remain, so FirstOrDefault returns null and
                        // no hyperlink is added.
                        string link = orderedHyperlinks.FirstOrDefault();
                        if (link != null)
                        {
                            spanList.Add(new TextSpan(TextSpan.SpanType.Hyperlink, link));
                        }
                        // The sequence is lazy, so each Skip works from the placeholder matches
                        // again rather than from a stored list.
                        orderedHyperlinks = orderedHyperlinks.Skip(1);
                    }
                }
            }
            return spanList;
        }

        private static IEnumerable<int> GetOrder(MatchCollection matches)
        {
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                string link = match.Value.TrimStart(new [] { '{' });
                link = link.TrimEnd(new[] { '}' });
                // The pattern matches only one digit, so the parse does not fail and the 0 default
                // is not used.
                Int32 value = 0;
                Int32.TryParse(link, out value);
                yield return value;
            }
        }

        private static IEnumerable<string> OrderedHyperlinks(IEnumerable<int> order, IList<string> hyperlinks)
        {
            return order.Select(index => hyperlinks[index]);
        }

        // Supported span types for detailed embedded text construction
        public struct TextSpan
        {
            public readonly SpanType Type;
            public readonly string Text;

            public TextSpan(SpanType type, string text)
            {
                Type = type;
                Text = text;
            }

            public enum SpanType
            {
                Run,     // Regular text
                Hyperlink // Clickable text
            }
        }

    } // public class EmbeddedTextHelper
}
