/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using a memory stream
 * between serializer and string. Serialize writes the object, then rewinds to read the text back;
 * Deserialize writes the string, then rewinds for the serializer.
 */
using System.IO;
using System.Runtime.Serialization.Json;

namespace EvvoLor.JsonConverter
{
    class ScbeJsonConverter
    {
        public static string Serialize(object obj)
        {
            if (obj == null)
            {
                // A null object yields null rather than the JSON literal null.
                return null;
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(memoryStream, obj);
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    // WriteObject leaves the position at the end, so without rewinding ReadToEnd
                    // would return an empty string.
                    memoryStream.Position = 0;
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static T Deserialize<T>(string jsonData) where T : new()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (StreamWriter streamWriter = new StreamWriter(memoryStream))
                {
                    streamWriter.Write(jsonData);
                    // Flush pushes the buffered characters into the stream before it is rewound
                    // and read.
                    streamWriter.Flush();

                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    memoryStream.Position = 0;
                    object returnValue = serializer.ReadObject(memoryStream);
                    return (T)returnValue;
                }
            }
        }
    }
}
