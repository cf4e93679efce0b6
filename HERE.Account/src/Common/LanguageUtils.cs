/*
 * Gets a culture's language code, passing it through unchanged except that "fil" becomes "tl".
 */
using HERE.Account;
using System.Globalization;

namespace HERE.Account.Common
{
    internal static class LanguageUtils
    {
        public static string GetTwoLetterISOLanguageName(CultureInfo currentCulture)
        {
            var lang = currentCulture.TwoLetterISOLanguageName;
            switch (lang)
            {
                // .NET gives a three-letter code when a language has no two-letter one, so
                // Filipino arrives as "fil".
                case "fil":
                    return "tl";
                default:
                    return lang;
            }
        }
    }
}
