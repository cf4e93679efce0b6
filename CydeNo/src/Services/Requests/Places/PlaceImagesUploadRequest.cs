/*
 * Uploads one JPEG photo as a multipart/form-data POST to a given address, signed with app
 * credentials and carrying a bearer token. SetHeader creates the boundary and the content type
 * before the base class writes the body. WriteToRequestStream then uses that same boundary to
 * frame a single file part and copies the photo in 4 KB chunks. The timeout comes from a dedicated
 * resource.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using Microsoft.Phone.Info;
using CydeNo.Extensions;
using CydeNo.Services.Dto.Places;

namespace CydeNo.Services.Requests.Places
{
    internal class PlaceImagesUploadRequest : PlacesCommunicationRequest<PlacesDetailsResultUpload>
    {
        private const string HeaderTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
        private const string ApplicationResourceKey = "PlacesImageUploadRequestDefaultTimeout";
        private static readonly int DefaultUploadTimeout;
        private readonly string href;
        private readonly string oauthToken;
        private readonly Stream photoStream;
        private string boundary;

        static PlaceImagesUploadRequest()
        {
            // 70 seconds is passed as the fallback if the resource is missing.
            DefaultUploadTimeout = CydeNo.OneWorld.Extensions.GetResource(Application.Current.Resources, ApplicationResourceKey, 70);
        }

        public PlaceImagesUploadRequest(string href, string oauthToken, Stream photoStream, PlaceUploadMetaData metaData)
        {
            this.href = href;
            this.oauthToken = oauthToken;
            this.photoStream = photoStream;
            MetaData = metaData;
            // Reads the same resource again with the static value as fallback, so both normally
            // agree.
            Timeout = CydeNo.OneWorld.Extensions.GetResource(Application.Current.Resources, ApplicationResourceKey, DefaultUploadTimeout);
        }

        /// <summary>
        /// Gets PlaceUploadMetaData.
        /// </summary>
        /// <remarks>
        /// The PlaceUploadMetaData defines the type of Place data being uploaded.
        /// The ContentType is defined as defined by Places API (image).
        /// The review is used by the rating service. (not relevant for place photo uploads)
        /// </remarks>
        public PlaceUploadMetaData MetaData { get; private set; }

        public override string Query
        {
            get { return href; }
        }

        protected override string Method
        {
            get { return "POST"; }
        }

        protected override void SetHeader()
        {
            base.SetHeader();
            // Built from the current tick count in hex, so each SetHeader call makes a new
            // boundary. The base class calls SetHeader before starting the POST, so the body
            // written later uses this same value.
            boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            Client.ContentType = "multipart/form-data; boundary=" + boundary;
            Client.Headers["Authorization"] = string.Format("Bearer {0}", oauthToken);
        }

        protected override void WriteToRequestStream(Stream requestStream)
        {
            if (photoStream == null)
            {
                // Without a photo nothing is written, not even a boundary, so the body is empty.
                return;
            }

            Write(requestStream, "--" + boundary + "\r\n");
            
            // Expands to a part header with the field name "file", the filename "fileName" and the
            // type image/jpeg, ending in the blank line that comes before the raw bytes.
            string header = string.Format(HeaderTemplate, "file", "fileName", "image/jpeg");            
            Write(requestStream, header);
            
            // The using disposes the caller's stream after copying, so a stream can be uploaded
            // only once.
            using (var stream = photoStream)
            {
                // Rewound so that bytes the caller already read are still sent; the stream must
                // therefore support seeking.
                stream.Position = 0;
                byte[] buffer = new byte[4096];
                int bytesRead;
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    requestStream.Write(buffer, 0, bytesRead);
                }
                // The boundary followed by two dashes closes the multipart body.
                Write(requestStream, "\r\n--" + boundary + "--\r\n");
            }
            photoStream.Close();
        }

        protected override Uri GetRequestUri()
        {
            // Returns null for an empty href.
            return SignSearchRequest(href);
        }
    }
}
