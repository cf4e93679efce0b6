/*
 * Classifies text direction with regular expressions over the Arabic and Hebrew Unicode blocks,
 * which count as right-to-left. Blank or null text gives false from every check. Digits and
 * non-word characters are neutral: "123" is both right-to-left and left-to-right, but not mixed.
 */
using System.Text.RegularExpressions;

namespace Drive.Utils
{
    public class TextDirectionHelper
    {
        /// <summary>
        /// Matches when every character is Arabic, Hebrew, a digit or a non-word character.
        /// </summary>
        private const string IS_RIGHT_TO_LEFT =
            @"^[\p{IsArabic}|\p{IsHebrew}|\W|\d]*$";

        private const string IS_LEFT_TO_RIGHT =
            @"^[^\p{IsArabic}|\p{IsHebrew}]*$";

        private const string HAS_RIGHT_TO_LEFT =
            @"[\p{IsArabic}|\p{IsHebrew}]+";

        /// <summary>
        /// Needs at least one word character that is neither a digit nor Arabic or Hebrew.
        /// </summary>
        private const string HAS_LEFT_TO_RIGHT =
            @"[^\p{IsArabic}|\p{IsHebrew}|\W|\d]+";

        public static bool IsRightToLeft(string text)
        {
            return IsMatch(text, IS_RIGHT_TO_LEFT);
        }

        public static bool IsLeftToRight(string text)
        {
            return IsMatch(text, IS_LEFT_TO_RIGHT);
        }

        public static bool IsMixed(string text)
        {
            return HasRightToLeft(text) && HasLeftToRight(text);
        }

        public static bool HasRightToLeft(string text)
        {
            return IsMatch(text, HAS_RIGHT_TO_LEFT);
        }

        public static bool HasLeftToRight(string text)
        {
            return IsMatch(text, HAS_LEFT_TO_RIGHT);
        }

        private static bool IsMatch(string text, string pattern)
        {
            // Returns before Regex.IsMatch, which keeps null away from the regex call.
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            return Regex.IsMatch(text, pattern);
        }
   }
}
