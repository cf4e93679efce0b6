using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace HERE.Account.Phone.Controls.Helpers
{
    /// <summary>
    /// Replace the token (0) through (9) with matching hyperlink index in the TermsTextBlock.
    /// The text is passed to the function as format.
    /// </summary>
    public static class EmbeddedTextHelper
    {
        public struct TextSpan
        {
            public enum SpanType
            {
                Run,
                Hyperlink
            }
            public readonly SpanType Type;
            public readonly string Text;

            public TextSpan(SpanType type, string text)
            {
                Type = type;
                Text = text;
            }
        }

        /// <summary>
        /// Reinstalling all the hyperlinks whose indexs matching tokens.
        /// </summary>
        /// <param name="format"> Input format string that only contains plain text and tokens. </param>
        /// <param name="hyperlinks"> Input hyperlinks as a Content collection. </param>
        /// <returns> Return a list of spans that split the input to text runs and hyperlinks. </returns>
        public static List<TextSpan> GetSpanList(string format, IList<string> hyperlinks)
        {
            var spanList = new List<TextSpan>();
            
            if (format == null) 
            {
                return spanList;
            }

            var count = hyperlinks.Count;
            var valid = true;

            for (int i = 0; i < count; ++i)
            {
                var token = string.Format("{{{0}}}", i);
                // Every link needs its token; one missing token returns an empty list rather than
                // partial text.
                valid &= format.Contains(token);
            }

            // Break the spans in the current TextBlock if every link token was found.
            if (valid)
            {   
                // Tokens are one digit, so at most ten links ({0} to {9}) can be placed; "{10}" is
                // left as plain text.
                var texts = Regex.Split(format, @"{\d}");
                var matches = Regex.Matches(format, @"{\d}");
                var order = GetOrder(matches);
                var links = order.OrderedHyperlinks(hyperlinks);
                
                foreach (var text in texts)
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        spanList.Add(new TextSpan(TextSpan.SpanType.Run, text));
                    }

                    // Split gives one more text than there are tokens, so the final text has no
                    // link after it and FirstOrDefault yields null.
                    var link = links.FirstOrDefault();

                    if (link != null)
                    {
                        spanList.Add(new TextSpan(TextSpan.SpanType.Hyperlink, link));
                    }
                    
                    // links is a lazy query, so each Skip stacks on the last and the hyperlink
                    // order is re-enumerated on each pass.
                    links = links.Skip(1);
                }
            }

            return spanList;
        }

        private static IEnumerable<int> GetOrder(MatchCollection matches)
        {
            foreach (Match match in matches)
            {
                // Get rid of open/close curly braces then convert the index string to an Int.
                var result = match.Value.TrimStart('{').TrimEnd('}');

                int index;
                // Every match holds a single digit, so parsing succeeds; a digit at or beyond the
                // link count throws when the list is indexed.
                int.TryParse(result, out index);

                yield return index;
            }
        }

        private static IEnumerable<string> OrderedHyperlinks(this IEnumerable<int> order, IList<string> hyperlinks)
        {
            // A token that appears twice emits the same link twice, following its order in the
            // text: "{1} and {0}" yields link 1 then link 0.
            return order.Select(index => hyperlinks[index]);
        }
    }
}
