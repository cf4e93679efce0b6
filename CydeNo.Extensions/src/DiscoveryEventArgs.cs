/*
 * Wraps native places event arguments in managed event-argument classes for managed handlers.
 * ManagedPlaceRequestEventArgs exposes the shared status code. ManagedDiscoveryEventArgs adds
 * paging and result data, and keeps its own typed reference to the same native object it passes to
 * the base. Every property reads through to the native arguments when it is accessed, so nothing
 * is read or copied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedPlaceRequestEventArgs : EventArgs
    {
        private readonly IPlacesEventArgs args;

        internal ManagedPlaceRequestEventArgs(IPlacesEventArgs args)
        {
            this.args = args;
        }

        public ManagedResultStatusCode ResultStatus
        {
            get { return (ManagedResultStatusCode)args.ResultStatus; }
        }
    }

    public partial class ManagedDiscoveryEventArgs : ManagedPlaceRequestEventArgs
    {
        private readonly DiscoveryEventArgs args;

        internal ManagedDiscoveryEventArgs(DiscoveryEventArgs args)
            : base(args)
        {
            this.args = args;
        }

        public bool HasMorePages
        {
            get { return args.HasMorePages; }
        }

        public ManagedDiscoveryRequest NextPageRequest
        {
            get { return new ManagedDiscoveryRequest(args.NextPageRequest); }
        }

        public IReadOnlyList<ManagedDiscoveryResult> Results
        {
            // Builds a new list on every read by passing each native result through ConvertResult,
            // so callers should keep the list rather than read this property in a loop.
            get { return args.Results.Select(ConvertResult).ToList(); }
        }

        public ManagedDiscoveryResultContext ResultsContext
        {
            get { return new ManagedDiscoveryResultContext(args.ResultsContext); }
        }
    }
}
