/*
 * Keeps fetched search results in memory, keyed by Id, and drops the oldest fifty in one batch
 * when an add would go past three hundred. Every add removes any earlier entry with the same Id,
 * or with an Href used as a key. That entry goes from both the dictionary and the order list, so
 * the fresh result goes to the end of the order. Tombstone saves the entries as Place objects plus
 * the order list to Storage, and Restore merges them back. If either of those throws, the cache
 * resets to empty.
 */
using System.Collections.Generic;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services
{
    /// <summary>
    /// A simple helper class that holds retreived search results.
    /// </summary>
    public class PlaceCache
    {
        #region constants

        /// <summary>
        /// These are the storage keys under which Tombstone saves and Restore reads the two
        /// collections.
        /// </summary>
        private const string PlaceDictionaryTombstoneKey = "PlaceDictionaryTombstoneKey";
        private const string InsertionOrderTombstoneKey = "OrdialListTombstoneKey";
        private const int MaxItems = 300;
        private const int NumToRemove = 50;
        #endregion
        
        #region constructors

        public PlaceCache()
        {
            this.places = new Dictionary<string, SearchResult>();
            this.insertionOrderKeys = new List<string>();
        }

        #endregion
        #region member variables

        private Dictionary<string, SearchResult> places;
        /// <summary>
        /// The order list holds keys oldest first, so its front is where eviction removes entries.
        /// </summary>
        private List<string> insertionOrderKeys;

        #endregion

        #region routines

        /// <summary>
        /// Returns a result by the specified serialized request
        /// </summary>
        public SearchResult GetBySerializedRequest(string serializedRequest)
        {
            return null;
        }

        /// <summary>
        /// Returns a result with the specified id.
        /// </summary>
        public SearchResult GetById(string id)
        {
            return FindValue(id);
        }

        /// <summary>
        /// Adds the passed result to the cache for future use. If a possible duplicate entry (based on Id and Href) is found, it is removed, in order to make sure that the freshest available place is cached.
        /// </summary>
        public void AddToCache(SearchResult[] results)
        {
            if (results == null)
            {
                return;
            }

            foreach (SearchResult result in results)
            {
                AddToCache(result);
            }
        }

        public void AddToCache<T>(T results) where T : IList<SearchResult>
        {
            if (results == null)
            {
                return;
            }

            foreach (SearchResult result in results)
            {
                AddToCache(result);
            }
        }

        public void AddToCache(Place result)
        {
            AddToCache((SearchResult)result);
        }

        public void AddToCache(SearchResult place)
        {
            // A result without an Id, or a null result, is not cached.
            string key = place == null ? null : place.Id;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // The eviction check runs before the add. For example, with 300 entries the 301st add
            // first removes the 50 oldest keys, leaving 250, then adds one for 251.
            if (places.Count + 1 > MaxItems && places.Count > NumToRemove)
            {
                for (int i = 0; i < NumToRemove; ++i)
                {
                    string toRemove = insertionOrderKeys[0];
                    if (!string.IsNullOrEmpty(toRemove))
                    {
                        places.Remove(toRemove);
                        insertionOrderKeys.RemoveAt(0);
                    }
                }
            }

            SearchResult byId = null;
            SearchResult byHref = null;

            if (!string.IsNullOrEmpty(place.Id))
            {
                if (places.TryGetValue(place.Id, out byId))
                {
                    places.Remove(place.Id);
                    insertionOrderKeys.Remove(place.Id);
                }
            }

            if (!string.IsNullOrEmpty(place.Href))
            {
                if (places.TryGetValue(place.Href, out byHref))
                {
                    places.Remove(place.Href);
                    insertionOrderKeys.Remove(place.Href);
                }
            }

            if (byId != null || byHref != null)
            {
                // Missing Id or Href values on the new result are filled from the entry it
                // replaces. The Id-keyed match is preferred over the Href-keyed match.
                place.Id = string.IsNullOrEmpty(place.Id) ? (byId ?? byHref).Id : place.Id;
                place.Href = string.IsNullOrEmpty(place.Href) ? (byId ?? byHref).Href : place.Href;
            }

            places.Add(key, place);
            insertionOrderKeys.Add(key);
        }

        public void Restore()
        {
            try
            {
                // Places are merged in and entries already in memory are kept; restored keys are
                // placed ahead of the in-memory order list.
                var restoredOrder = Storage.GetTombstoneValue(InsertionOrderTombstoneKey, new List<string>());
                var dict = Storage.GetTombstoneValue(PlaceDictionaryTombstoneKey, new Dictionary<string, Place>());
                var added = new List<string>();
                foreach (var key in dict.Keys)
                {
                    Place value = null;
                    // Keys already in memory keep their current value, and the restored copy is
                    // ignored.
                    if (!places.ContainsKey(key) && dict.TryGetValue(key, out value))
                    {
                        places.Add(key, value);
                        added.Add(key);
                    }
                }

                var merged = new List<string>();
                // The restored order list is only a template. Keys that were not actually added
                // from the restored dictionary are dropped from it.
                foreach (var key in restoredOrder)
                {
                    if (added.Remove(key))
                    {
                        merged.Add(key);
                    }
                }

                // Example: memory order [X], restored entries A, B, C with saved order [C, A] give
                // [C, A, B, X]. Added keys missing from the saved order follow in dictionary
                // order.
                merged.AddRange(added);
                merged.AddRange(insertionOrderKeys);
                insertionOrderKeys = merged;
            }
            catch (System.Exception)
            {
                places = new Dictionary<string, SearchResult>();
                insertionOrderKeys = new List<string>();
            }
        }

        public void Tombstone()
        {
            try
            {
                var dict = new Dictionary<string, Place>();
                SearchResult value;
                foreach (var key in places.Keys)
                {
                    if (places.TryGetValue(key, out value))
                    {
                        // The saved dictionary holds Place values, so any plain SearchResult is
                        // copied into a new Place first.
                        dict.Add(key, value is Place ? value as Place : new Place().CopySearchResultInfo(value));
                    }
                }

                Storage.SetTombstoneKey(InsertionOrderTombstoneKey, insertionOrderKeys);
                Storage.SetTombstoneKey(PlaceDictionaryTombstoneKey, dict);
            }
            catch (System.Exception)
            {
                places = new Dictionary<string, SearchResult>();
                insertionOrderKeys = new List<string>();
            }
        }

        private SearchResult FindValue(string key)
        {
            // A null or empty key returns null, and so does a key that is not present.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            SearchResult result;
            places.TryGetValue(key, out result);
            return result;
        }

        #endregion
    }
}
