using System;
using System.Threading;

namespace EvvoLor.Backends
{
    /// <summary>
    /// One HTTP request to the web service: verb, address and JSON payload.
    /// </summary>
    internal class WebRequest
    {
        internal WebRequest(Method method, Uri uri)
        {
            Method = method;
            Uri = uri;
            Cancellation = new CancellationTokenSource();
        }

        internal Method Method { get; private set; }

        internal Uri Uri { get; private set; }

        /// <summary>
        /// JSON body sent with POST and PUT.
        /// </summary>
        internal string Payload { get; set; }

        internal CancellationTokenSource Cancellation { get; private set; }

        internal bool Aborted { get; private set; }

        /// <summary>
        /// Cancels the request; its callback is not called.
        /// </summary>
        internal void Abort()
        {
            Aborted = true;
            Cancellation.Cancel();
        }
    }
}
