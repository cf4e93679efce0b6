using System.Collections.Generic;

namespace EvvoLor.Backends
{
    /// <summary>
    /// The business objects read from the local store, by clientId, so one row maps to one instance.
    /// </summary>
    internal class ObjectCache
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        /// <summary>
        /// The cached object, or null when none is cached under the id or it is of another type.
        /// </summary>
        public T GetObject<T>(string clientId) where T : class
        {
            object cached;
            return clientId != null && objects.TryGetValue(clientId, out cached) ? cached as T : null;
        }

        /// <summary>
        /// An object without clientId (a row from before clientIds) is not cached.
        /// </summary>
        public void Add(string clientId, object businessObject)
        {
            if (clientId != null)
            {
                objects[clientId] = businessObject;
            }
        }

        public void Clear()
        {
            objects.Clear();
        }
    }
}
