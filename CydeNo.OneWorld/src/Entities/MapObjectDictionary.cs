/*
 * Holds map objects keyed to their user objects in a lock-guarded Dictionary and raises Changed
 * after each mutation that actually adds or removes entries. Each event carries a fresh dictionary
 * of only the affected pairs, in AddedMapObjects or RemovedMapObjects with the other left null.
 * Events are raised after the lock is released, so handlers can call back into the dictionary.
 * Adding an existing key is ignored without an event, and the explicit IDictionary indexer setter
 * replaces values without any event. Keys and Values return copied lists, while enumeration walks
 * the inner dictionary directly.
 */
namespace CydeNo.OneWorld.Entities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using CydeNo.OneWorld.Events;
    using Nokia.CALTATO;

    /// <summary>
    /// Used to store MapObjects and their respective user data - MapUserObject or NMAA.MapIcon.
    /// </summary>
    internal class MapObjectDictionary<TKey, TValue> : IDictionary<TKey, TValue>,
        ICollection<KeyValuePair<TKey, TValue>>,
        IEnumerable<KeyValuePair<TKey, TValue>>
        where TKey : CydeNo.OneWorld.IMapObject
        where TValue : IMapUserObject
    {
        /// <summary>
        /// Guards every access to mapObjects except the unlocked Count read and the null check in
        /// GetMapObjectData.
        /// </summary>
        private readonly object thisLock = new object();
        private readonly Dictionary<TKey, TValue> mapObjects;

        public MapObjectDictionary()
        {
            this.mapObjects = new Dictionary<TKey, TValue>();
        }

        public event MapObjectDictionaryChangedEventHandler<TKey, TValue> Changed;

        #region Public Methods

        public int Count
        {
            get
            {
                return this.mapObjects.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                ICollection<TKey> keys;
                lock (this.thisLock)
                {
                    // Copied inside the lock, so the returned list is unaffected by later changes.
                    keys = this.mapObjects.Keys.ToList();
                }

                return keys;
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                ICollection<TValue> values;
                lock (this.thisLock)
                {
                    values = this.mapObjects.Values.ToList();
                }

                return values;
            }
        }

        /// <summary>
        /// Position-based key access: ElementAt walks the keys in the Dictionary's enumeration
        /// order, costing O(index), and throws for an out-of-range index. The setter always throws.
        /// </summary>
        public TKey this[int index]
        {
            get
            {
                TKey element = default(TKey);
                lock (this.thisLock)
                {
                    element = this.mapObjects.Keys.ElementAt(index);
                }

                return element;
            }

            set
            {
                throw new NotSupportedException("Not supported");
            }
        }

        /// <summary>
        /// Reachable only through an IDictionary reference. The getter throws KeyNotFoundException
        /// for a missing key, and the setter overwrites silently without raising Changed.
        /// </summary>
        TValue IDictionary<TKey, TValue>.this[TKey key]
        {
            get
            {
                TValue temp = default(TValue);
                lock (this.thisLock)
                {
                    temp = this.mapObjects[key];
                }

                return temp;
            }
            set
            {
                lock (this.thisLock)
                {
                    mapObjects.Remove(key);
                    mapObjects[key] = value;
                }
            }
        }

        public TValue GetMapIcon(TKey data)
        {
            // A default key returns default without taking the lock; a missing key also yields
            // default through TryGetValue.
            if (object.Equals(data, default(TKey)))
            {
                return default(TValue);
            }

            TValue mapIcon;
            lock (this.thisLock)
            {
                this.mapObjects.TryGetValue(data, out mapIcon);

                return mapIcon;
            }
        }

        /// <summary>
        /// Reverse lookup by a linear scan that compares value Ids and returns the first matching
        /// key, or default when nothing matches or userObject is default.
        /// </summary>
        public TKey GetMapObjectData(TValue userObject)
        {
            if (this.mapObjects == null || object.Equals(userObject, default(TValue)))
            {
                return default(TKey);
            }

            TKey mapObjectData;
            lock (this.thisLock)
            {
                mapObjectData = this.mapObjects.Where(pair => userObject.Id == pair.Value.Id).Select(pair => pair.Key).FirstOrDefault();
            }

            return mapObjectData;
        }

        public void Add(TKey mapObject, TValue mapUserObject)
        {
            Dictionary<TKey, TValue> newObjects;

            lock (this.thisLock)
            {
                // An existing key keeps its stored value, and no event is raised.
                if (this.mapObjects.ContainsKey(mapObject))
                {
                    return;
                }

                this.mapObjects[mapObject] = mapUserObject;
            }

            // The event is built and raised outside the lock with a one-entry dictionary.
            newObjects = new Dictionary<TKey, TValue>();
            newObjects[mapObject] = mapUserObject;
            this.RaiseMapObjectsAdded(newObjects);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> collection)
        {
            if (collection == null)
            {
                throw new ArgumentException("Collection is null", "collection");
            }

            // Materialized once so that a lazy sequence is not enumerated twice, by Any and by the
            // loop.
            IList<KeyValuePair<TKey, TValue>> items = collection as IList<KeyValuePair<TKey, TValue>> ?? collection.ToList();

            if (!items.Any())
            {
                return;
            }

            var addedItems = new Dictionary<TKey, TValue>();

            // The lock is taken per item, so other threads can interleave between items. For
            // duplicates within the input, the first occurrence wins: [(a,1),(a,2),(b,3)] stores
            // a→1 and b→3 and raises one event with those two entries.
            foreach (var item in items)
            {
                lock (this.thisLock)
                {
                    if (this.mapObjects.ContainsKey(item.Key))
                    {
                        continue;
                    }

                    this.mapObjects[item.Key] = item.Value;
                }

                addedItems[item.Key] = item.Value;
            }

            if (addedItems.Any())
            {
                this.RaiseMapObjectsAdded(addedItems);
            }
        }

        /// <summary>
        /// Rejects a default key. The result and the event depend on the removed value not being
        /// default, so a key stored with a default value is removed yet returns false and raises no
        /// event.
        /// </summary>
        public bool Remove(TKey mapObject)
        {
            if (object.Equals(mapObject, default(TKey)))
            {
                throw new ArgumentNullException("mapObject", "key is null");
            }

            TValue mapUserObject;

            lock (this.thisLock)
            {
                if (this.mapObjects.TryGetValue(mapObject, out mapUserObject))
                {
                    this.mapObjects.Remove(mapObject);
                }
            }

            if (!object.Equals(mapUserObject, default(TValue)))
            {
                var removedObjects = new Dictionary<TKey, TValue>();
                removedObjects[mapObject] = mapUserObject;
                this.RaiseMapObjectsRemoved(removedObjects);

                return true;
            }

            return false;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return this.Remove(item.Key);
        }

        /// <summary>
        /// Keys that are absent are skipped, and every removal is reported together in one event
        /// after the loop.
        /// </summary>
        public void RemoveRange(IEnumerable<TKey> collection)
        {
            if (collection == null)
            {
                throw new ArgumentException("Collection is null", "collection");
            }

            IList<TKey> items = collection as IList<TKey> ?? collection.ToList();

            if (!items.Any())
            {
                return;
            }

            Dictionary<TKey, TValue> removedItems = new Dictionary<TKey, TValue>();

            foreach (var item in items)
            {
                TValue mapUserObject;
                bool removed;

                lock (this.thisLock)
                {
                    removed = this.mapObjects.TryGetValue(item, out mapUserObject);
                    if (removed)
                    {
                        this.mapObjects.Remove(item);
                    }
                }

                if (!object.Equals(mapUserObject, default(TValue)))
                {
                    removedItems[item] = mapUserObject;
                }
            }

            if (removedItems.Any())
            {
                this.RaiseMapObjectsRemoved(removedItems);
            }
        }

        public void Clear()
        {
            IDictionary<TKey, TValue> removedObjects;

            lock (this.thisLock)
            {
                // Copying and clearing happen under the same lock, so the event reports exactly
                // what was removed; an already empty dictionary raises nothing.
                removedObjects = new Dictionary<TKey, TValue>(this.mapObjects);
                this.mapObjects.Clear();
            }

            if (removedObjects != null && removedObjects.Any())
            {
                this.RaiseMapObjectsRemoved(removedObjects);
            }
        }

        public bool ContainsKey(TKey mapObject)
        {
            lock (this.thisLock)
            {
                return this.mapObjects.ContainsKey(mapObject);
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return this.ContainsKey(item.Key);
        }

        /// <summary>
        /// The lock covers only getting the enumerator, not the enumeration that follows.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            IEnumerator<KeyValuePair<TKey, TValue>> enumerator;

            lock (this.thisLock)
            {
                enumerator = this.mapObjects.GetEnumerator();
            }

            return enumerator;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool TryGetValue(TKey mapObject, out TValue mapUserObject)
        {
            lock (this.thisLock)
            {
                return this.mapObjects.TryGetValue(mapObject, out mapUserObject);
            }
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
        }
        #endregion

        private void RaiseMapObjectsAdded(IDictionary<TKey, TValue> objects)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave the handler null.
            var eventHandler = this.Changed;
            if (eventHandler != null)
            {
                eventHandler(this, new MapObjectDictionaryChangedEventArgs<TKey, TValue>(objects, null));
            }
        }

        private void RaiseMapObjectsRemoved(IDictionary<TKey, TValue> objects)
        {
            var eventHandler = this.Changed;
            if (eventHandler != null)
            {
                eventHandler(this, new MapObjectDictionaryChangedEventArgs<TKey, TValue>(null, objects));
            }
        }
    }
}
