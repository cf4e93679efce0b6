/*
 * Joins strings with a separator, dropping duplicates and null, empty or whitespace-only entries:
 * "a", " ", "a", "b" with ", " gives "a, b".
 */
using System.Linq;

namespace Drive.Utils
{
    public static class StringHelper
    {
        public static string CleanConcatenate(string separator, params string[] strings)
        {
            var filteredStrings = strings.Distinct().Where(str => !string.IsNullOrWhiteSpace(str));

            return string.Join(separator, filteredStrings);
        }    
    }
}
