// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: a dictionary saved to a file in the store's folder.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The application's settings. Values are kept in memory and written, each with its type,
    /// to the file __ApplicationSettings in the store on Save().
    /// </summary>
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    applicationSettings.Load();
                }
                return applicationSettings;
            }
        }

        private static string SettingsPath
        {
            get { return IsolatedStorageFile.GetUserStoreForApplication().FullPath(FileName); }
        }

        private void Load()
        {
            if (!File.Exists(SettingsPath))
            {
                return;
            }
            foreach (var entry in XDocument.Load(SettingsPath).Root.Elements("entry"))
            {
                var type = Type.GetType((string)entry.Attribute("type"));
                if (type == null)
                {
                    continue;
                }
                using (var reader = entry.Elements().First().CreateReader())
                {
                    values[(string)entry.Attribute("key")] = new DataContractSerializer(type).ReadObject(reader);
                }
            }
        }

        /// <summary>
        /// Writes every value to the settings file.
        /// </summary>
        public void Save()
        {
            var root = new XElement("settings");
            foreach (var pair in values.Where(p => p.Value != null))
            {
                var type = pair.Value.GetType();
                var value = new StringWriter();
                using (var writer = XmlWriter.Create(value))
                {
                    new DataContractSerializer(type).WriteObject(writer, pair.Value);
                }
                root.Add(new XElement("entry", new XAttribute("key", pair.Key),
                    new XAttribute("type", type.AssemblyQualifiedName), XDocument.Parse(value.ToString()).Root));
            }
            new XDocument(root).Save(SettingsPath);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public bool TryGetValue(string key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return values.Remove(key);
        }

        public void Clear()
        {
            values.Clear();
        }

        public int Count
        {
            get { return values.Count; }
        }

        public ICollection<string> Keys
        {
            get { return values.Keys; }
        }

        public ICollection<object> Values
        {
            get { return values.Values; }
        }

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly { get { return false; } }
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) { values.Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) { return ((ICollection<KeyValuePair<string, object>>)values).Contains(item); }
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) { ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, index); }
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) { return ((ICollection<KeyValuePair<string, object>>)values).Remove(item); }
        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }
}
