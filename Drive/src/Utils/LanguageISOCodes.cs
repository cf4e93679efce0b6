using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Drive.Utils
{
    /// <summary>
    /// Looks up ISO 639-2/B codes by two-letter culture name; the table file is reloaded on every
    /// call, and an unmatched culture with no matching parent yields an empty string.
    /// </summary>
    public class LanguageISOCodes
    {
        // these languages are not supported by the NMAA system
        public static readonly List<string> UnsupportedLangCodes = new List<string>() {"nb"};
        
        // look up the MARC code of a culture in the xml table file
        public static string GetMarcCode(CultureInfo culture)
        {
            // default (empty) marc code
            string marcCode = "";

            // load file with language codes
            XDocument xdoc = XDocument.Load("Assets/Extras/LanguageISOCodes.xml");
            // get all languages from the list
            var languages = xdoc.Descendants("language");

            // check if twoletter ISO code match any language in the table
            foreach (var lang in languages)
            {
                // compare two-letter ISO codes
                if (culture.TwoLetterISOLanguageName.ToUpper() == ((string) lang.Attribute("ISO_639_1")).ToUpper())
                {
                    // save results marc code
                    marcCode = ((string) lang.Attribute("ISO_639_2B")).ToUpper();
                    // First match wins, so duplicate ISO_639_1 rows later in the table are
                    // ignored.
                    break;
                }
            }

            // if marc code is not found try parent language
            if (string.IsNullOrEmpty(marcCode))
            {
                CultureInfo parentCulture = culture.Parent;
                // The invariant culture is its own parent, so the equality check stops the
                // recursion there.
                if (parentCulture != null && !parentCulture.Equals(culture))
                {
                    // A specific culture such as "de-AT" falls back to its neutral parent "de"
                    // only when its own name found nothing.
                    marcCode = GetMarcCode(parentCulture);
                }
            }

            return marcCode;
        }
    }
}
