/*
 * Finds where a search string matches inside a trimmed title so that part can be highlighted.
 */
using System.Text.RegularExpressions;
using CydeNo.Services;

namespace CydeNo.UIComponents
{
    public class PlaceInfoHelper
    {
        public static int[] FindHighlights(string titleString, string searchString)
        {
            titleString = titleString.Trim();

            // Stays empty for a blank search or when nothing matches; otherwise it holds {index,
            // length}, measured within the trimmed title.
            var firstItem = new int[] { };
            if (!string.IsNullOrEmpty(searchString))
            {
                Match match = SearchHistory.GetMatchResult(titleString, searchString);
                if (match.Success)
                {
                    firstItem = new int[] { match.Index, match.Length };
                }
            }

            return firstItem;
        }
    }
}
