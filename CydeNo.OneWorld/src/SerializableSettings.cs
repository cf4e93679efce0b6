using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This class is intended to be a replacement for <see cref="MapSettings"/>, allowing you to easily store
    /// combinations of int, double and string data that are persistent between the different parts of your application.
    /// <para/>
    /// Among the additional advantages over <see cref="MapSettings"/> are that support for storing double values
    /// as well as arrays of int, double and string values.
    /// <para/>
    /// Unlike <see cref="MapSettings"/> you do not need to use the Microsoft.Phone.Extensions.Maps library.
    /// <para/>
    /// Sample code:
    /// <code>
    /// <para>// write settings</para>
    /// <para>var settings = new SerializableSettings();</para>
    /// <para>settings.SetValue("int", 1);</para>
    /// <para>settings.SetValue("double", 2.0);</para>
    /// <para>settings.SetValue("string", "3");</para>
    /// <para>var serialized = settings.Serialize();</para>
    /// <code/><para/>
    /// <para/>
    /// <para>// read settings</para>
    /// <para>var settings = new SerializableSettings(serialized); </para>
    /// <para>int val1 = settings.GetValue("int", 0);</para>
    /// <para>double val2 = settings.GetValue("double", 0.0);</para>
    /// <para>string val3 = settings.GetValue("string", "");</para>
    /// <code/>
    /// </summary>
    internal class SerializableSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableSettings"/> class.
        /// </summary>
        public SerializableSettings()
        {
            // All values live in one dictionary keyed by name, so a key holds one value of any
            // type and a later SetValue of another type replaces it.
            this.InternalStorage = new Dictionary<string, object>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableSettings"/> class.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        public SerializableSettings(byte[] bytes)
        {
            // Corrupt bytes give an empty store; bytes that deserialize to something other than
            // Dictionary<string, object> leave the store null.
            this.InternalStorage = Deserialize(bytes);
        }

        /// <summary>
        /// Gets or sets the internal storage.
        /// </summary>
        /// <value>The internal storage.</value>
        private Dictionary<string, object> InternalStorage { get; set; }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void SetValue(string key, bool value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <returns>a byte array</returns>
        public byte[] Serialize()
        {
            using (var ms = new MemoryStream())
            {
                try
                {
                    var serializer = GetSerializer();
                    serializer.WriteObject(ms, this.InternalStorage);
                    // The stream is rewound after writing so ReadFully copies from the start.
                    ms.Position = 0;
                    return ReadFully(ms);
                }
                catch (SerializationException)
                {
                    // A serialization failure returns an empty array rather than throwing.
                    return new byte[0];
                }
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
        /// <returns><c>True</c> or <c>False</c></returns>
        public bool GetValue(string key, bool defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, int value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public int GetValue(string key, int defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
       
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public double GetValue(string key, double defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, double value)
        {
            this.SetValueInternal(key, value);
        }
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public string GetValue(string key, string defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, string value)
        {
            this.SetValueInternal(key, value);
        }

        #region color overloads
        
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, Color value)
        {
            // A color is stored as four bytes in A, R, G, B order; GetValue(string, Color) reads
            // them back in that order.
            this.SetValueInternal(key, new[] { value.A, value.R, value.G, value.B });
        }
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public Color GetValue(string key, Color defaultValue)
        {
            // If the key is missing, the default color's bytes are stored, so reading the key
            // later returns that color.
            var bytes = this.GetValueInternal(key, new[] { defaultValue.A, defaultValue.R, defaultValue.G, defaultValue.B });
            return Color.FromArgb(bytes[0], bytes[1], bytes[2], bytes[3]);
        }

        #endregion

        #region one long overloads

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, System.DateTime value)
        {
            // A DateTime is stored by its Ticks only, so its Kind is not kept; it reads back as
            // Unspecified.
            this.SetValueInternal(key, value.Ticks);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public System.DateTime GetValue(string key, System.DateTime defaultValue)
        {
            var value = this.GetValueInternal(key, defaultValue.Ticks);
            return new System.DateTime(value);
        }
        #endregion

        #region one byte array overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, byte[] value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public byte[] GetValue(string key, byte[] defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region list<int> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, List<int> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public List<int> GetValue(string key, List<int> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region list<double> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, List<double> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public List<double> GetValue(string key, List<double> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region list<string> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, List<string> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public List<string> GetValue(string key, List<string> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region list<byte[]> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, List<byte[]> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public List<byte[]> GetValue(string key, List<byte[]> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region dictionary<string, int> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, Dictionary<string, int> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public Dictionary<string, int> GetValue(string key, Dictionary<string, int> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region dictionary<string, double> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, Dictionary<string, double> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public Dictionary<string, double> GetValue(string key, Dictionary<string, double> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region dictionary<string, string> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, Dictionary<string, string> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public Dictionary<string, string> GetValue(string key, Dictionary<string, string> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        #region dictionary<string, byte[]> overloads
        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, Dictionary<string, byte[]> value)
        {
            this.SetValueInternal(key, value);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result value.</returns>
        public Dictionary<string, byte[]> GetValue(string key, Dictionary<string, byte[]> defaultValue)
        {
            return this.GetValueInternal(key, defaultValue);
        }
        #endregion

        /// <summary>
        /// Returns whether or not the specified key is stored within the SerializableSettings instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True if and only if the provided key is stored within the instance, otherwise false.</returns>
        public bool Contains(string key)
        {
            lock (this.InternalStorage)
            {
                return this.InternalStorage.ContainsKey(key);
            }
        }

        /// <summary>
        /// Deserializes the specified bytes.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>The deserialized dictionary.</returns>
        private static Dictionary<string, object> Deserialize(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                var serializer = GetSerializer();
                try
                {
                    return serializer.ReadObject(ms) as Dictionary<string, object>;
                }
                catch (SerializationException)
                {
                    return new Dictionary<string, object>();
                }
            }
        }

        /// <summary>
        /// Reads the fully.
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <returns>A byte array</returns>
        private static byte[] ReadFully(Stream input)
        {
            // Copies in 16 KB blocks until Read returns 0.
            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <returns>A Serializer instance</returns>
        private static DataContractSerializer GetSerializer()
        {
            // Value types stored under object need declared known types; a value whose type is not
            // listed here or a primitive makes WriteObject fail, and Serialize then returns an
            // empty array.
            var knownTypes = new List<System.Type>
                                            {
                                                typeof(List<int>),
                                                typeof(List<double>),
                                                typeof(List<string>),
                                                typeof(List<byte[]>),
                                                typeof(Dictionary<string, int>),
                                                typeof(Dictionary<string, double>),
                                                typeof(Dictionary<string, string>),
                                                typeof(Dictionary<string, byte[]>),
                                            };

            // A new serializer is built on each call; reading and writing must use the same known
            // types or old bytes will not read.
            return new DataContractSerializer(typeof(Dictionary<string, object>), knownTypes);
        }

        /// <summary>
        /// Gets the value internal.
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>A class of generic type</returns>
        private TObject GetValueInternal<TObject>(string key, TObject defaultValue)
        {
            lock (this.InternalStorage)
            {
                if (!this.InternalStorage.ContainsKey(key))
                {
                    // A missing key is given the default value, so reading adds that key and the
                    // default is saved by a later Serialize.
                    this.InternalStorage[key] = defaultValue;
                }
                // The cast throws InvalidCastException if the key holds a value of another type,
                // for example an int read with a double default.
                return (TObject)this.InternalStorage[key];
            }
        }

        /// <summary>
        /// Sets the value internal.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private void SetValueInternal(string key, object value)
        {
            lock (this.InternalStorage)
            {
                // Setting replaces any earlier value for the key whatever its type.
                this.InternalStorage[key] = value;
            }
        }
    }
}
