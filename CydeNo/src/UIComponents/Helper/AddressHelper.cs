using System;
using CydeNo.OneWorld;
using CydeNo.Services.Entities.Place;
using System.Collections.Generic;
using CydeNo.UIComponents.Messages;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace CydeNo.UIComponents.Helper 
{
    /// <summary>
    /// Helper methods related to addresses.
    /// </summary>
    public static class AddressHelper 
    {
        /// <summary>
        /// Matches "&lt;br&gt;", "&lt;br/&gt;" and "&lt;br /&gt;" in any case.
        /// </summary>
        private static readonly Regex CleanHtmlRegex = new Regex(@"<br\s?/?>", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Two or more CRLF pairs in a row become one newline, for example "a\r\n\r\n\r\nb" becomes
        /// "a" + newline + "b".
        /// </summary>
        private static readonly Regex NewlineRegex = new Regex(@"(\r\n){2,}", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        /// <summary>
        /// One shared worker and queue, so lists are formatted one at a time in the order they were
        /// queued.
        /// </summary>
        private static BackgroundWorker addressWorker;
        private static Queue<IList<SearchResult>> listsToFormat;

        /// <summary>
        /// Formats an object using the Search.json object format 
        /// and returns a one line string.
        /// </summary>
        /// <param name="address">Obejct to be formatted.</param>
        /// <returns>String: One line string with the address information.</returns>
        public static string FormatAsSearchResultAddress(Address address)
        {
            if (address == null)
            {
                return string.Empty;
            }

            // Only the first line of the SearchResultAddress format is used.
            return CleanupFormattedAddress(Address.GetFormattedAddress(address, "SearchResultAddress")[0]);
        }

        /// <summary>
        /// Hack for handling remaining HTML-tags or wrong responses that reaches the app.
        /// </summary>
        /// <param name="oneLinedAddress">Address to clean.</param>
        /// <returns>String: Cleaned up address</returns>
        public static string CleanupFormattedAddress(this string oneLinedAddress)
        {
            return oneLinedAddress == null ? string.Empty : CleanHtmlRegex.Replace(oneLinedAddress, Environment.NewLine);
        }

        /// <summary>
        /// Parses a given string for occurrences of more than one consecutive <para>&#92;r&#92;n</para> string and replaces them with a system-wide valid newline constant.
        /// </summary>
        /// <param name="inputString">The string to parse.</param>
        /// <returns>The cleaned copy of the inputString.</returns>
        public static string CleanupNewlineCharacters(string inputString)
        {
            return inputString == null ? string.Empty : NewlineRegex.Replace(inputString, Environment.NewLine).Trim();
        }

        /// <summary>
        /// Removes all occurrences of the <para>&#92;r&#92;n</para> string and trims the result.
        /// </summary>
        /// <param name="inputString">The string to parse.</param>
        /// <returns>The cleaned copy of the inputString.</returns>
        public static string RemoveNewlineCharacters(string inputString)
        {
            return inputString == null ? string.Empty : inputString.Replace("\r\n", "").Trim();
        }

        /// <summary>
        /// Formats an object using the full address format 
        /// and returns a collapsed one line string.
        /// </summary>
        /// <remarks>This String is used for routs message. For making routes, it's necessary to have 
        /// an unified string to match with the "Search.json Where=" parameter, so make sure that you maintain
        /// this and the <see cref="FormatAsSearchResultAddress"/>, as similar as you can, in order to produce earlier found results.</remarks>
        /// <param name="address">Object to be formatted.</param>
        /// <returns>String: One line string with the address information.</returns>
        public static string FormatAsFullAddress(Address address)
        {
            // Tags become newlines before the runs are collapsed, so newlines made from tags are
            // collapsed and trimmed too.
            return address == null ? string.Empty : CleanupNewlineCharacters(CleanupFormattedAddress(string.Join(Environment.NewLine, Address.GetFormattedAddress(address, "FullAddress"))));
        }

        public static event EventHandler<GeneralEventArgs> AddressFormattingDone;

        /// <summary>
        /// Cancels the current address formatting.
        /// </summary>
        public static void CancelAsyncAddressFormatting()
        {
            if (listsToFormat != null)
            {
                // The queue is emptied first so the completion handler has no next list to start.
                listsToFormat.Clear();    
            }
            
            if (addressWorker != null && addressWorker.IsBusy)
            {
                addressWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Updates the addressFormatted property of the given List
        /// </summary>
        /// <typeparam name="T">Type of list</typeparam>
        /// <param name="collection">List with searchresults</param>
        public static void UpdateAddressFormatForList<T>(T collection) where T : IList<SearchResult>
        {
            if (collection == null)
            {
                return;
            }

            // Check if we are already using a background worker
            if (addressWorker == null)
            {
                addressWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
                addressWorker.DoWork += AddressFormatAsync;
            }

            AddToAddressQueue(collection);
        }
        
        private static void AddToAddressQueue<T>(T list) where T : IList<SearchResult>
        {
            if (listsToFormat == null)
            {
                listsToFormat = new Queue<IList<SearchResult>>();
            }

            listsToFormat.Enqueue(list);

            if (!addressWorker.IsBusy)
            {
                // RunWorkerCompleted is added before each run and removed in the handler, which
                // keeps exactly one subscription per run.
                addressWorker.RunWorkerCompleted += AddressFormatCompleted;
                addressWorker.RunWorkerAsync(listsToFormat.Dequeue());
            }
        }

        private static void AddressFormatAsync(object sender, DoWorkEventArgs e)
        {
            var formatList = e.Argument as IList<SearchResult>;

            if (formatList == null)
            {
                return;
            }

            for (int i = 0; !e.Cancel && i < formatList.Count; i++)
            { 
                var item = formatList[i];

                // Cancellation is checked before each item, so a cancelled run stops part way
                // through a list.
                if (addressWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (item != null && item.Address != null)
                {
                    // A cached format wins. A new format is stored in both places only when no
                    // cached value exists, null or empty.
                    item.Address.AddressFormatted = item.CachedSearchAddressFormat
                        ?? FormatAsSearchResultAddress(item.Address);

                    if (string.IsNullOrEmpty(item.CachedSearchAddressFormat))
                    {
                        item.AddressFormatted = item.Address.AddressFormatted;
                        item.CachedSearchAddressFormat = item.Address.AddressFormatted;
                    }
                }
            }
        }

        private static void AddressFormatCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            addressWorker.RunWorkerCompleted -= AddressFormatCompleted;

            if (AddressFormattingDone != null)
            {
                // Raised after every run, cancelled or not, before the next queued list starts.
                AddressFormattingDone(sender, new GeneralEventArgs(e.Cancelled || e.Error != null ? null : e.Result));
            }

            // Cancelling empties the queue, so any list waiting here was queued after the
            // cancellation and still runs.

            if (listsToFormat.Count > 0 && !addressWorker.IsBusy)
            {
                addressWorker.RunWorkerCompleted += AddressFormatCompleted;
                addressWorker.RunWorkerAsync(listsToFormat.Dequeue());
            }
        }
    }
}
