using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Phone.Shell;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services
{
    /// <summary>
    /// The SearchCache class stores the results of a search.  The class allows results to be indexed either by 
    /// placeId or by the ordinal position the search result was received in.  The class currently does not 
    /// provide a way to query the results by the position value or to update the data that was provided as part 
    /// of the search result.
    /// 
    /// The class also provides a way to tombstone the search result so that the data can be restored should the
    /// program be closed.
    /// </summary>
    public class SearchCache
    {
        /// <summary>
        /// These keys are shared by Tombstone, Restore and Clear. Renaming one orphans data already
        /// saved under the old name.
        /// </summary>
        const string ResltsTombstoneKey = "SearchCache._result";
        const string QueryTombstoneKey = "SearchCache._query";
        const string HighlightedPinIDKey = "SearchCache._highlightedPinID";

        private readonly Dictionary<string, SearchResult> indexedByPlaceID;
        private readonly Dictionary<int, SearchResult> indexedByOrdinal;

        /// <summary>
        /// Get the Pin ID of the pushpin that should be highlighted
        /// </summary>
        public string HighlightedPinID
        {
            get { return this.highlightedPinID; }
        }
        private string highlightedPinID;


        /// <summary>
        /// Constructor for the class.  Creates all containers and restores any saved results.
        /// </summary>
        public SearchCache()
        {
            this.indexedByPlaceID = new Dictionary<string, SearchResult>();
            this.indexedByOrdinal = new Dictionary<int, SearchResult>();

            this.Restore();
        }


        /// <summary>
        /// Check if the search cache requires restoration, i.e. there is something in the tombstone.
        /// </summary>
        public static bool RequiresRestoration(PhoneApplicationService service)
        {
            // The saved results are looked up in Storage, where Tombstone writes.
            return !string.IsNullOrEmpty(Storage.GetPersistentKey<string>(SearchCache.ResltsTombstoneKey, null));
        }


        /// <summary>
        /// Retrieves a search result by its ordinal.  If the ordinal isn't in the result set an error is thrown.
        /// </summary>
        /// <param name="ordinal">Ordinal position of the result from the search</param>
        /// <returns>A SearchResult in the cache</returns>
        public SearchResult GetByOrdinal(int ordinal)
        {
            if (this.indexedByOrdinal.ContainsKey(ordinal))
            {
                return this.indexedByOrdinal[ordinal];
            }

            throw new ArgumentException("The supplied ordinal is not in the cache");
        }


        /// <summary>
        /// Get the search result by place ID.
        /// </summary>
        /// <param name="placeID">String place ID</param>
        /// <returns>The search result for the place ID</returns>
        public virtual SearchResult GetByPlaceID(string placeID)
        {
            if (!string.IsNullOrEmpty(placeID) && this.indexedByPlaceID.ContainsKey(placeID))
            {
                return this.indexedByPlaceID[placeID];
            }

            return null;
        }


        /// <summary>
        /// Get the result that have been previously saved from teh tombstone.
        /// </summary>
        public void Restore(Type[] knownTypes = null)
        {
            string query = Storage.GetPersistentKey<string>(QueryTombstoneKey, null);
            string data = Storage.GetPersistentKey<string>(ResltsTombstoneKey, null);
            this.highlightedPinID = Storage.GetPersistentKey<string>(HighlightedPinIDKey, null);
            // With no saved results, nothing is restored and the indexes stay empty, even if a
            // query was saved.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            // knownTypes must list any subclasses of SearchResult that were saved. Otherwise
            // ReadObject fails on them.
            DataContractJsonSerializer dataSerializer = new DataContractJsonSerializer(typeof(SearchResult[]), knownTypes);
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                var results = (SearchResult[])dataSerializer.ReadObject(stream);
                this.SetSearch(query, results);
            }
        }


        /// <summary>
        /// Save the search result to the tombstone
        /// </summary>
        public void Tombstone()
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SearchResult[]));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this.Result);
                // GetBuffer can be longer than the data written, so only the first Length bytes
                // are decoded.
                string data = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
                Storage.SetPersistentKey(ResltsTombstoneKey, data);
            }

            // A null query is saved as empty.
            Storage.SetPersistentKey(QueryTombstoneKey, string.IsNullOrEmpty(this.Query) ? string.Empty : this.Query);
            Storage.SetPersistentKey(HighlightedPinIDKey, this.highlightedPinID);
        }


        /// <summary>
        /// Clear the saved highlighted pin id
        /// </summary>
        public void ClearHighlightedPinID()
        {
            this.highlightedPinID = null;
        }


        /// <summary>
        /// Set the saved highlighted pin id
        /// </summary>
        /// <param name="pinID">Pin ID of a search result.</param>
        public void SetHighlightedPinID(string pinID)
        {
            this.highlightedPinID = pinID;
        }


        /// <summary>
        /// Sets the cache to hold a new query and results.
        /// </summary>
        /// <param name="query">String - query the results came from</param>
        /// <param name="result">Array of SearchResult objects - results to cache</param>
        public void SetSearch(string query, SearchResult[] result)
        {
            this.Result = result;
            this.Query = query;

            // The indexes must be rebuilt whenever Result changes, or lookups return stale
            // entries.
            this.IndexResults();
        }


        /// <summary>
        /// Clear all of the data from the cache.
        /// </summary>
        public void Clear()
        {
            this.indexedByPlaceID.Clear();
            this.indexedByOrdinal.Clear();
            this.Result = null;
            this.Query = null;

            // The highlighted pin field itself is not reset, only its saved copy.
            Storage.ClearPersistentKey(ResltsTombstoneKey);
            Storage.ClearPersistentKey(QueryTombstoneKey);
            Storage.ClearPersistentKey(HighlightedPinIDKey);
        }

        /// <summary>
        /// Create the indexes on the data for quicker retrieval at the expense of memory usage.
        /// </summary>
        private void IndexResults()
        {
            this.indexedByPlaceID.Clear();
            this.indexedByOrdinal.Clear();
            // Ordinals count only the indexed results. For example, results [A, null id, A, B]
            // give A=0 and B=1, so ordinals can differ from array positions.
            int ordinal = 0;

            if (this.Result != null)
            {
                foreach (SearchResult result in this.Result)
                {
                    // If searched by address, return multiple search results where each is a single address component result.
                    // For our purpose, we ignore the component results and only show the ones with full address results.
                    if (result.Id != null && !this.indexedByPlaceID.ContainsKey(result.Id))
                    {
                        Helper.AddOrUpdate(this.indexedByPlaceID, result.Id, result);
                        Helper.AddOrUpdate(this.indexedByOrdinal, ordinal, result);
                        ordinal++;
                    }
                }
            }
        }


        /// <summary>
        /// Count the number of results
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;

                if (this.Result != null)
                {
                    // Counts every result in the array, including those skipped by the indexes, so
                    // it can exceed the number of valid ordinals.
                    count = this.Result.Length;
                }

                return count;
            }
        }


        /// <summary>
        /// The query that was used to retrieve the results from the search cache
        /// </summary>
        public string Query { get; private set; }


        /// <summary>
        /// The results retrieved from the search cache
        /// </summary>
        public SearchResult[] Result { get; private set; }
    }
}
