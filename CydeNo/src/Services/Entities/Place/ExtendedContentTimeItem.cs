using System.Collections.Generic;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Contains hours of operation for a place
    /// </summary>
    public class ExtendedContentTimeItem : ExtendedContentItem
    {
        /// <summary>
        /// Opening schedule of the place
        /// </summary>
        public ExtendedContentTimeRange[] Schedule { get; set; }

        /// <summary>
        /// Display hours noted from open hours display
        /// </summary>
        public string Notes { get; set; }


        /// <summary>
        /// Method that will return condensed information with opening hours
        /// </summary>
        /// <param name="fullSchedule">The full schedule</param>
        /// <returns>The condensed schedule</returns>
        public List<string>[] GetCondensedSchedule(ExtendedContentTimeRange[] fullSchedule)
        {
            // Merges consecutive days with the same From and To. Each group starts with "From -
            // To", followed by its days. For example, Mon 09:00-17:00, Tue 09:00-17:00, Wed
            // 10:00-14:00 gives ["09:00 - 17:00","Mon","Tue"] and ["10:00 - 14:00","Wed"].
            int i = 0;
            // Sized for the worst case of one group per day, then trimmed at the end.
            var condensedSchedule = new List<string>[fullSchedule.Length];
            // Empty input gives an empty array. A null fullSchedule throws on .Length.
            if (fullSchedule.Length == 0)
            {
                return condensedSchedule;
            }
            for (int index = 0; index < fullSchedule.Length; index++)
            {
                var currentItem = fullSchedule[index];
                var previousItem = index > 0 ? fullSchedule[index - 1] : null;
                if (index == 0)
                {
                    condensedSchedule[i] = new List<string> { currentItem.From + " - " + currentItem.To, currentItem.Day };
                }
                else
                {

                    // Only adjacent entries are compared, so equal hours separated by a different
                    // day form separate groups. The previous entry's From and To must be non-null.
                    if (previousItem != null && (!previousItem.From.Equals(currentItem.From) || !previousItem.To.Equals(currentItem.To)))
                    {
                        i = i + 1;
                        condensedSchedule[i] = new List<string>();
                        condensedSchedule[i].Add(currentItem.From + " - " + currentItem.To);
                        condensedSchedule[i].Add(currentItem.Day);

                    }
                    else
                    {
                        condensedSchedule[i].Add(currentItem.Day);
                    }
                }
            }

            // i is the index of the last filled group, so i + 1 groups are copied out.
            var outputArray = new List<string>[i + 1];
            System.Array.Copy(condensedSchedule, outputArray, i + 1);
            return outputArray;
        }
    }
}
