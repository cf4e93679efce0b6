/*
 * Common base for place requests. It appends the app id and token to each address and asks for
 * gzip-compressed JSON in the user's language, with a map-version header. It can also insert a
 * plain-text format and a page size into a URL. Credentials and the map version are read once per
 * generic instantiation in the static constructor.
 */
using System;
using System.Windows;
using CydeNo.Extensions;

namespace CydeNo.Services.Requests.Places
{
    /// <summary>
    /// Base class for Places communication requests with json or msjson response protocol
    /// Use Execute to send request
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    internal abstract class PlacesCommunicationRequest<TResult> : JsonCommunicationRequest<TResult>
    {
        protected static readonly string XMapVersion;
        protected static readonly string AppId;
        protected static readonly string AppToken;

        static PlacesCommunicationRequest()
        {
            XMapVersion = "nlp-hybrid:" + MapExtensions.GetMapVersion();
            // "0" is passed as the fallback when a resource is missing.
            AppId = CydeNo.OneWorld.Extensions.GetResource(Application.Current.Resources, "AppID", "0");
            AppToken = CydeNo.OneWorld.Extensions.GetResource(Application.Current.Resources, "AppToken", "0");
        }

        /// <summary>
        /// Method for answers that don't require a query string
        /// </summary>
        public override string Query
        {
            // Null rather than empty; subclasses that work from an address return that address
            // here instead.
            get { return null; }
        }

        /// <summary>
        /// Adds AppID and AppToken to the initial string
        /// </summary>
        /// <param name="uriString">
        /// Complete uri as string
        /// </param>
        /// <returns>
        /// The <see cref="Uri"/>.
        /// </returns>
        protected Uri SignSearchRequest(string uriString)
        {
            // Empty input yields null, which then becomes the request address.
            if (string.IsNullOrEmpty(uriString))
            {
                return null;
            }

            var uri = new Uri(uriString, UriKind.Absolute);
            var queryDictionary = uri.ParseQueryString();
            queryDictionary.AddOrUpdate("app_id", AppId);
            queryDictionary.AddOrUpdate("app_code", AppToken);
            if (!string.IsNullOrEmpty(uri.Query))
            {
                // The old query text is cut from the address because the rebuilt dictionary
                // already holds those parameters plus the credentials, so they are appended only
                // once.
                uri = new Uri(uri.OriginalString.Replace(uri.Query, string.Empty));
            }
            uri = uri.FormatQueryString(queryDictionary);
            return uri;
        }

        protected override void SetHeader()
        {
            base.SetHeader();

            Client.Accept = "application/json";
            // Declares gzip support; the base class decompresses the reply when its
            // Content-Encoding says gzip.
            Client.Headers["Accept-Encoding"] = "gzip";
            Client.Headers["Accept-Language"] = Helper.GetCurrentBrowserLanguage;

            if (!string.IsNullOrEmpty(XMapVersion))
            {
                Client.Headers["X-MapVersion"] = XMapVersion;
            }
        }

        protected string SetResultsSizeAndFormat(string url, int size = 25)
        {
            // Empty or whitespace-only input is returned unchanged.
            if (string.IsNullOrEmpty(url) || string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            var indexOfAppId = url.IndexOf("app_id", StringComparison.Ordinal);
            if (indexOfAppId != -1)
            {
                // Inserted just before "app_id", so ...?q=x&app_id=A becomes
                // ...?q=x&tf=plain&size=25&app_id=A with the default size.
                var stringToAdd = Helper.Template("tf=plain&size={0}&", size);
                return url.Insert(indexOfAppId, stringToAdd);
            }
            else
            {
                // Without app_id the parameters start a new query with "?", so this branch expects
                // a URL that has no query yet.
                return url + "?places-only&tf=plain&size=" + size;
            }
        }
    }
}
