/*
 * Sends a review of a place as an authenticated POST and parses the reply as
 * PlacesDetailsResultUpload. The constructor fixes the title, description, rating and token. When
 * the base class executes, it builds the client, calls SetHeader to add the JSON content type and
 * bearer token, then, because Method is POST, calls WriteToRequestStream to write the body before
 * reading the response.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Windows;
using Microsoft.Phone.Info;
using CydeNo.Extensions;
using CydeNo.Services.Dto.Places;

namespace CydeNo.Services.Requests.Places
{
    internal class PlacesReviewUploadRequest : PlacesCommunicationRequest<PlacesDetailsResultUpload>
    {
        private const string ApplicationResourceKey = "PlacesReviewUploadRequestDefaultTimeout";
        /// <summary>
        /// Read once per type; the constructor reads the same key again and falls back to this
        /// value, so the timeout is the resource value when present, else 40.
        /// </summary>
        private static readonly int DefaultUploadTimeout;
        private readonly int rating;
        private readonly string href;
        private readonly string title;
        private readonly string description;
        private readonly string oauthToken;

        static PlacesReviewUploadRequest()
        {
            // 40 seconds unless the resource overrides it.
            DefaultUploadTimeout = CydeNo.OneWorld.Extensions.GetResource(Application.Current.Resources, ApplicationResourceKey, 40);
        }
        
        public PlacesReviewUploadRequest(string href, string oauthToken, string title, string description, int rating, PlaceUploadMetaData metaData)
        {
            this.href = href;
            this.oauthToken = oauthToken;
            this.title = title;
            // Description is cut to at most 2048 characters; a null description throws here.
            this.description = description.Length > 2048 ? description.Substring(0, 2048) : description; // max length allowed by HERE
            this.rating = rating;
            MetaData = metaData;
            // Replaces the 30-second base default; the base class reads Timeout as seconds when it
            // arms its timer.
            Timeout = CydeNo.OneWorld.Extensions.GetResource(Application.Current.Resources, ApplicationResourceKey, DefaultUploadTimeout);
        }

        public PlaceUploadMetaData MetaData { get; private set; }

        public override string Query
        {
            // Query stays the raw href, while GetRequestUri sends the signed form.
            get { return href; }
        }

        protected override string Method
        {
            get { return "POST"; }
        }

        protected override void SetHeader()
        {
            // Runs first so the User-Agent header is set before the upload headers are added.
            base.SetHeader();
            // The content type value is JSON in UTF-8.
            Client.ContentType = "application/json; charset=UTF-8";
            Client.Headers["Authorization"] = string.Format("Bearer {0}", oauthToken);
        }

        protected override void WriteToRequestStream(Stream requestStream)
        {
            var data = new PlaceReviewUpload
            {
                Title = title,
                Description = description,
                Rating = rating
            };
            var dataProcessor = new DataContractJsonSerializer(typeof(PlaceReviewUpload));
            // Body is the review as JSON with title, description and rating.
            dataProcessor.WriteObject(requestStream, data);
        }

        protected override Uri GetRequestUri()
        {
            return SignSearchRequest(href);
        }
    }
}
