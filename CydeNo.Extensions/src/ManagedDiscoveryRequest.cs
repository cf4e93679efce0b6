/*
 * Turns a native discovery request into a managed one that raises a managed ResultReady event. The
 * constructor subscribes to the native event, and the handler rewraps each native result in
 * ManagedDiscoveryEventArgs. The base class holds the same native object, so BeginRequest and
 * Cancel act on the request whose event is hooked here.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedDiscoveryRequest : ManagedPlacesRequest
    {
        private readonly DiscoveryRequest request;

        public ManagedDiscoveryRequest()
            : this(new DiscoveryRequest())
        {
        }

        internal ManagedDiscoveryRequest(DiscoveryRequest request)
            : base(request)
        {
            this.request = request;
            this.request.ResultReady += OnResultReady;
        }

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check even when nobody
        /// has subscribed.
        /// </summary>
        public event EventHandler<ManagedDiscoveryEventArgs> ResultReady = (sender, args) => { };

        public ManagedCategoryFilter CategoryFilter
        {
            get { return new ManagedCategoryFilter(request.CategoryFilter); }
            // Stores the native filter held by the given wrapper; a null value throws
            // NullReferenceException.
            set { request.CategoryFilter = value.CategoryFilter; }
        }

        public string QueryString
        {
            get { return request.QueryString; }
            set { request.QueryString = value; }
        }

        public ManagedDiscoveryRequestType Type
        {
            get { return (ManagedDiscoveryRequestType)request.Type; }
        }

        protected void OnResultReady(DiscoveryRequest sender,
              DiscoveryEventArgs args)
        {
            ResultReady(this, new ManagedDiscoveryEventArgs(args));
        }
    }
}
