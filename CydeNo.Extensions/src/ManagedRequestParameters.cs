using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// PlacesAPI request parameters.
    /// </summary>
    public class ManagedRequestParameters
    {
        /// <summary>
        /// The native parameters object is shared, not copied, so changes made through any wrapper
        /// of it are visible to every request using it.
        /// </summary>
        private readonly Nokia.CALTATO.RequestParameters requestParameters;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedRequestParameters"/> class.
        /// </summary>
        public ManagedRequestParameters()
        {
            this.requestParameters = new Nokia.CALTATO.RequestParameters();
        }

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedRequestParameters"/> class by wrapping an <see cref="Nokia.NMAA.RequestParameters"/> instance.
        /// </summary>
        /// <param name="requestParameters"><see cref="Nokia.NMAA.RequestParameters"/> instance.</param>
        internal ManagedRequestParameters(Nokia.CALTATO.RequestParameters requestParameters)
        {
            this.requestParameters = requestParameters;
        }

        /// <summary>
        /// Gets or sets an assigned application code, if any.
        /// </summary>
        public string ApplicationCode
        {
            get { return this.requestParameters.ApplicationCode; }
            set { this.requestParameters.put_ApplicationCode(value); }
        }

        /// <summary>
        /// Gets or sets an assigned application id, if any.
        /// </summary>
        public string ApplicationId
        {
            get { return this.requestParameters.ApplicationId; }
            set { this.requestParameters.put_ApplicationId(value); }
        }

        /// <summary>
        /// Gets or sets the type of network connection to request.
        /// </summary>
        public ManagedConnectivityMode ConnectivityMode
        {
            // The managed and native enum types are used interchangeably here, so their values
            // must stay aligned.
            get { return (ManagedConnectivityMode)this.requestParameters.ConnectivityMode; }
            set { this.requestParameters.put_ConnectivityMode((Nokia.CALTATO.ConnectivityMode)value); }
        }

        /// <summary>
        /// Gets or sets the cookie support of the server response.
        /// </summary>
        public ManagedCookieSupport CookieSupport
        {
            get { return (ManagedCookieSupport)this.requestParameters.CookieSupport; }
            set { this.requestParameters.put_CookieSupport((Nokia.CALTATO.CookieSupport)value); }
        }

        /// <summary>
        /// Gets or sets the desired number of results to return in the response. 
        /// The number of results returned in the response may be more or less than desired, depending on server-side limits and query considerations.
        /// To request the same number of results that will be displayed on a given screen, it is frequently helpful to multiply the display count by some constant factor (for example, specify double the number of results that can be displayed on the screen at a given time).
        /// </summary>
        public int DesiredResultCount
        {
            get { return (int)this.requestParameters.DesiredResultCount; }
            // A negative value is cast to uint without checking, so -1 becomes 4294967295.
            set { this.requestParameters.put_DesiredResultCount((uint)value); }
        }

        /// <summary>
        /// Gets or sets the mobility mode to use for fetching routing, Places API, and geocoding information.
        /// </summary>
        public ManagedMobilityMode MobilityMode
        {
            get { return (ManagedMobilityMode)this.requestParameters.MobilityMode; }
            set { this.requestParameters.put_MobilityMode((Nokia.CALTATO.MobilityMode)value); }
        }

        /// <summary>
        /// Gets or sets the format to use for textual information in the response.
        /// </summary>
        public ManagedTextFormat TextFormat
        {
            get { return (ManagedTextFormat)this.requestParameters.TextFormat; }
            set { this.requestParameters.put_TextFormat((Nokia.CALTATO.TextFormat)value); }
        }

        /// <summary>
        /// Gets or sets network timeout value in milliseconds.
        /// </summary>
        public int Timeout
        {
            get { return (int)this.requestParameters.Timeout; }
            // The same unchecked cast applies: -1 becomes 4294967295 milliseconds. The getter
            // casts back to int, so values above int.MaxValue read as negative.
            set { this.requestParameters.put_Timeout((uint)value); }
        }

        /// <summary>
        /// Passed to native constructors such as PlacesApi.
        /// </summary>
        internal Nokia.CALTATO.RequestParameters RequestParameters
        {
            get { return requestParameters; }
        }

        /// <summary>
        /// Adds a custom HTTP request header to the query string.
        /// </summary>
        /// <param name="name">The name of the HTTP request header to add to the query string.</param>
        /// <param name="value">The value of the HTTP request header to add to the query string,     for example: "127.0.0.1".</param>
        public void AddCustomHeader(string name, string value)
        {
            // Headers are stored on the native object and apply to every request that uses these
            // parameters.
            this.requestParameters.AddCustomHeader(name, value);
        }

        /// <summary>
        /// Retrieves a custom HTTP request header from the query string.
        /// </summary>
        /// <param name="name">Name of the custom HTTP request header to retrieve from the query string</param>
        /// <returns><see cref="System.String"/> String value containing the HTTP request header</returns>
        public string GetCustomHeader(string name)
        {
            return this.requestParameters.GetCustomHeader(name);
        }
    }
}
