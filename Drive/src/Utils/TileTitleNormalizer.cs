using System.Text;

namespace Drive.Utils
{
    /// <summary>
    ///     Normalizes a string to be used as live tile title.
    /// </summary>
    public class TileTitleNormalizer
    {
        /// <summary>
        ///     Non-breakable space.
        /// </summary>
        public const string NON_BREAKABLE_SPACE = "\u00A0";

        /// <summary>
        ///     Adds a NBSP after non-alphanumeric characters as live tiles do not support wrapping at certain
        ///     character but only at space. This replaces all spaces with NBSP so the title will never wrap.
        /// </summary>
        /// <param name="originalTitle">Original title.</param>
        /// <returns>Normalized title</returns>
        public static string ConvertToLiveTileTitle(string originalTitle)
        {
            // Null and empty both yield an empty string, so callers never receive null.
            if (string.IsNullOrEmpty(originalTitle)) return string.Empty;

            // Set only after at least one letter or digit has been written, so leading punctuation
            // and spaces are dropped instead of becoming a leading NBSP.
            var lastCharacterNonAlpha = false;
            var resultBuilder = new StringBuilder();
            for (var i = 0; i < originalTitle.Length; i++)
                if (char.IsLetterOrDigit(originalTitle, i))
                {
                    if (lastCharacterNonAlpha) resultBuilder.Append(NON_BREAKABLE_SPACE);
                    resultBuilder.Append(originalTitle[i]);
                    lastCharacterNonAlpha = false;
                }
                else if (resultBuilder.Length > 0)
                {
                    lastCharacterNonAlpha = true;
                }

            return resultBuilder.ToString();
        }
    }
}
