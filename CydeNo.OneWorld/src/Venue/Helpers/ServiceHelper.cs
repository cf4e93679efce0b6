/*
 * Service plumbing for venue data: Json.NET serialisation, starting HEAD or gzip-accepting web
 * requests and unpacking gzip bodies, and loading or saving JSON in the application's isolated
 * storage. The static constructor builds the building-JSON and tile URI templates from application
 * resources once, on first use of the class. The three file methods take one shared lock, so they
 * never run at the same time, and they swallow exceptions, reporting failure as null or false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using Newtonsoft.Json;
using CydeNo.OneWorld.Venue.Dto;
using System.Net;
using System.IO.IsolatedStorage;
using Ionic.Zlib;

namespace CydeNo.OneWorld.Venue.Helpers
{
    internal static class ServiceHelper
    {
        /// <summary>
        /// Sent as the Accept-Encoding value for zipped requests.
        /// </summary>
        private const string GzipContentType = "gzip";
        /// <summary>
        /// Serialises isolated storage access by LoadFromJsonFile and both SaveToJsonFile
        /// overloads.
        /// </summary>
        private static readonly object Locker;

        static ServiceHelper()
        {
            Locker = new object();
            // Application.Current and its resources must exist when the class is first used, since
            // the templates are read from them here.
            InitializeRequestTemplates();
        }

        /// <summary>
        /// Building JSON address: the chosen origin with the app_code/app_id query appended.
        /// </summary>
        public static string JsonUriTemplate { get; private set; }

        /// <summary>
        /// Tile address with six placeholders, {0} to {5}, left to be filled for each tile.
        /// </summary>
        public static string TileUriTemplate { get; private set; }

        /// <summary>
        /// The reader is never closed here, so disposing the stream stays with the caller.
        /// </summary>
        public static T DeserializeJson<T>(Stream stream)
        {
            var serializer = new JsonSerializer();
            JsonReader reader = new JsonTextReader(new StreamReader(stream));
            return (T) serializer.Deserialize(reader, typeof (T));
        }

        /// <summary>
        /// Returns null instead of throwing when reading or parsing fails.
        /// </summary>
        public static T SafelyDeserializeJson<T>(Stream stream) where T : class
        {
            T result = null;
            try
            {
                result = DeserializeJson<T>(stream);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Produces indented JSON in a new MemoryStream positioned at 0; the caller disposes it.
        /// </summary>
        public static Stream SerializeJson<T>(T obj)
        {
            return GenerateStreamFromString(JsonConvert.SerializeObject(obj, Formatting.Indented));
        }

        /// <summary>
        /// With HEAD the callback gets the response headers without a body.
        /// </summary>
        internal static void BeginGetHeadersResponce(HttpWebRequest webRequest, AsyncCallback callback, object state)
        {
            webRequest.Method = "HEAD";
            webRequest.BeginGetResponse(callback, state);
        }

        /// <summary>
        /// Asks for gzip content; read the response with GetZippedResponseStream.
        /// </summary>
        internal static void BeginGetZippedResponce(HttpWebRequest webRequest, AsyncCallback callback, object state)
        {
            webRequest.Headers["Accept-Encoding"] = GzipContentType;
            webRequest.BeginGetResponse(callback, state);
        }

        /// <summary>
        /// The whole body is decompressed into memory and rewound, so the result stays readable
        /// after the using block disposes the network stream.
        /// </summary>
        internal static Stream GetZippedResponseStream(HttpWebResponse webResponse)
        {
            using (Stream responseStream = webResponse.GetResponseStream())
            {
                Stream destStream = new GZipStream(responseStream, CompressionMode.Decompress);
                Stream unzippedResponseStream = new MemoryStream();
                destStream.CopyTo(unzippedResponseStream);
                unzippedResponseStream.Seek(0, SeekOrigin.Begin);
                return unzippedResponseStream;
            }
        }

        /// <summary>
        /// Returns null both when the file is missing and when opening or parsing fails.
        /// </summary>
        internal static T LoadFromJsonFile<T>(string path) where T : class
        {
            lock (Locker)
            {
                try
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(path))
                        {
                            using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.Open))
                            {
                                return DeserializeJson<T>(stream);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Writes obj as indented JSON under the lock; any exception gives false.
        /// </summary>
        internal static bool SaveToJsonFile<T>(T obj, string path)
        {
            lock (Locker)
            {
                try
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.OpenOrCreate))
                        {
                            using (Stream serializedStream = SerializeJson(obj))
                            {
                                serializedStream.CopyTo(stream);
                                return true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Copies jsonStream from its current position; the stream is not disposed here and stays
        /// with the caller.
        /// </summary>
        internal static bool SaveToJsonFile(Stream jsonStream, string path)
        {
            lock (Locker)
            {
                try
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.OpenOrCreate))
                        {
                            jsonStream.CopyTo(stream);
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Passes maximum latitude and minimum longitude first, then minimum latitude and maximum
        /// longitude, the order PathHelper.GetBoundingBox uses for LocationRectangle.
        /// </summary>
        internal static LocationRectangle GetBoundingRectangle(CydeNo.OneWorld.Venue.Dto.BuildingBox box)
        {
            return MapMathHelper.CreateBoundingRectangle(box.MaxLatitude, box.MinLongitude, box.MinLatitude,
                box.MaxLongitude);
        }

        /// <summary>
        /// The writer is flushed but not disposed, because disposing it would close the returned
        /// stream; Position is reset so readers start at the beginning.
        /// </summary>
        private static Stream GenerateStreamFromString(string str)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        private static void InitializeRequestTemplates()
        {
            // Both templates end with the same app_code/app_id query.
            string uriParams = GetUriParams();
            JsonUriTemplate = GetJsonUriTemplate(uriParams);
            TileUriTemplate = GetTileUriTemplate(uriParams);
        }

        private static string GetTileUriTemplate(string uriParams)
        {
            string origin = "http://cdn.example/p/d/mdoors/apollo/";
            if (ChinaConfiguration.IsChinaVariant)
            {
                origin = "http://cdn.example/p/d/mdoors/apollo/";
            }
            // A "CydeNo.OneWorld.VenueTileRequestHost" resource in the app replaces the
            // default origin.
            if (Application.Current.Resources.Contains("CydeNo.OneWorld.VenueTileRequestHost"))
            {
                origin = Application.Current.Resources["CydeNo.OneWorld.VenueTileRequestHost"].ToString();
            }
            // Only origin and the query are real values; the middle argument goes in as literal
            // text, giving origin + "L{0}/{1}/{2}/{3}/{4}/{5}.png" + query, whose six placeholders
            // are filled later.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}L{1}.png{2}",
                origin,
                "{0}/{1}/{2}/{3}/{4}/{5}",
                uriParams);
        }

        private static string GetJsonUriTemplate(string uriParams)
        {
            string origin = "http://cdn.example/p/d/mdoors/fbld_gz/{0}.json.gz";
            if (ChinaConfiguration.IsChinaVariant)
            {
                origin = "http://cdn.example/p/d/mdoors/fbld_gz/{0}.json.gz";
            }
            // The resource replaces the default origin entirely; the query is still appended to
            // it.
            if (Application.Current.Resources.Contains("CydeNo.OneWorld.VenueBuildingIdUrl"))
            {
                origin = Application.Current.Resources["CydeNo.OneWorld.VenueBuildingIdUrl"].ToString();
            }
            return origin + uriParams;
        }

        /// <summary>
        /// A missing AppName or AppID leaves its value empty, giving "?app_code=&amp;app_id=";
        /// spaces in the name become underscores.
        /// </summary>
        private static string GetUriParams()
        {
            string appName = string.Empty;
            string appId = string.Empty;
            if (Application.Current.Resources.Contains("AppName"))
            {
                appName = Application.Current.Resources["AppName"].ToString().Replace(' ', '_');
            }
            if (Application.Current.Resources.Contains("AppID"))
            {
                appId = Application.Current.Resources["AppID"].ToString();
            }
            return string.Format("?app_code={0}&app_id={1}", appName, appId);
        }
    }
}
