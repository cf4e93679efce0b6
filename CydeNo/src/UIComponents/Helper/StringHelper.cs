/*
 * Normalises Greek text before upper-casing. Accented and dialytika vowels and final sigma are
 * mapped to their plain lowercase forms, then culture-aware ToUpper runs, so the uppercase output
 * carries no accents.
 */
using System;
using System.Linq;
using System.Text;

namespace CydeNo.UIComponents.Helper
{
    public static class StringHelper
    {
        public static string RemoveGreekDiacritics(string originalString)
        {
            if (String.IsNullOrEmpty(originalString))
            {
                return originalString;
            }
            StringBuilder diacriticString = new StringBuilder();
            // Paired by index: each character maps to the one at the same position in
            // nodiacriticChars, e.g. 'ΐ' to 'ι' and final 'ς' to 'σ'.
            char[] diacriticChars = new char[] { 'ά', 'έ', 'ή', 'ί', 'ϊ', 'ΐ', 'ό', 'ύ', 'ϋ', 'ΰ', 'ώ', 'ς' };
            char[] nodiacriticChars = new char[] { 'α', 'ε', 'η', 'ι', 'ι', 'ι', 'ο', 'υ', 'υ', 'υ', 'ω', 'σ' };

            // Strings containing none of the listed characters are returned as they are.
            if (originalString.IndexOfAny(diacriticChars) > -1)
            {
                // Preserve the first char
                string firstChar = originalString.Substring(0, 1);
                // Only characters after the first are replaced, so "άέ" becomes "άε"; a
                // one-character string gets an empty remainder and comes back unchanged.
                string remainingChars = originalString.Length > 1 ? originalString.Substring(1) : String.Empty;

                // Remove the diacritics
                diacriticString.Length = 0;
                diacriticString.Append(remainingChars);

                for (int i = 0; i < diacriticChars.Length; i++)
                {
                    diacriticString.Replace(diacriticChars[i], nodiacriticChars[i]);
                }

                return firstChar + diacriticString;
            }
            return originalString;
        }

        public static string ToUpper(string originalString)
        {
            if (String.IsNullOrEmpty(originalString))
            {
                return originalString;
            }
            // Mapping first means, for example, that "καλή" becomes "καλη" and then "ΚΑΛΗ" under
            // the current language from Services.Helper.
            originalString = RemoveGreekDiacritics(originalString);
            return originalString.ToUpper(Services.Helper.GetCurrentLanguage);
        }
    }
}
