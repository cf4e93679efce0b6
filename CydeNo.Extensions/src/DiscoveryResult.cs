/*
 * Exposes native discovery results as a managed class hierarchy: a link object at the root, a
 * generic discovery result, and subclasses for filter-criteria and place results. Each subclass
 * passes its native object up to the base constructor and also keeps a field of its own, more
 * specific type, so every level reads from one underlying object. Properties convert on each read.
 * Nested native objects become new wrappers, and native coordinates and boxes become
 * device-location types through extension methods.
 */
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using System;
using System.Device.Location;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    public class ManagedLinkObject
    {
        private readonly ILinkObject link;

        /// <summary>
        /// The public constructor builds an empty native LinkObject, while the internal one wraps
        /// an existing native link taken from results.
        /// </summary>
        public ManagedLinkObject()
        {
            link = new LinkObject();
        }

        internal ManagedLinkObject(ILinkObject link)
        {
            this.link = link;
        }

        public ManagedIconInfo IconInfo
        {
            // Returns null when the native link has no icon, unlike Supplier and Via in
            // ManagedMedia, which wrap without checking.
            get { return link.IconInfo != null ? new ManagedIconInfo(link.IconInfo) : null; }
        }

        public string Id
        {
            get { return link.Id; }
        }

        public string Link
        {
            get { return link.Link; }
        }

        public string Name
        {
            get { return link.Name; }
        }

        public string Type
        {
            get { return link.Type; }
        }
    }

    public class ManagedDiscoveryResult : ManagedLinkObject
    {
        private readonly IDiscoveryResult discoveryResult;

        internal ManagedDiscoveryResult(IDiscoveryResult discoveryResult)
            : base(discoveryResult)
        {
            this.discoveryResult = discoveryResult;
        }

        public virtual ManagedDiscoveryResultType ResultType
        {
            // The cast is by numeric value, so ManagedDiscoveryResultType must keep the same
            // underlying values as the native result type; a value with no matching member passes
            // through without error.
            get { return (ManagedDiscoveryResultType)discoveryResult.ResultType; }
        }
    }

    public class ManagedDiscoveryFilterCriteriaResult : ManagedDiscoveryResult
    {
        private readonly IDiscoveryFilterCriteriaResult result;

        internal ManagedDiscoveryFilterCriteriaResult(IDiscoveryFilterCriteriaResult result)
            : base(result)
        {
            this.result = result;
        }

        public ManagedDiscoveryRequest DiscoveryRequest
        {
            // Each read wraps the native request in a new ManagedDiscoveryRequest, and that
            // constructor subscribes to the native ResultReady, so every wrapper obtained here
            // raises its own ResultReady when the native request raises its event.
            get { return new ManagedDiscoveryRequest(result.DiscoveryRequest); }
        }

        public override ManagedDiscoveryResultType ResultType
        {
            get { return (ManagedDiscoveryResultType)result.ResultType; }
        }

        public double? Weight
        {
            get { return result.Weight; }
        }
    }

    public class ManagedDiscoveryPlaceResult : ManagedDiscoveryResult
    {
        private readonly DiscoveryPlaceResult discoveryPlaceResult;

        internal ManagedDiscoveryPlaceResult(DiscoveryPlaceResult discoveryPlaceResult)
            : base(discoveryPlaceResult)
        {
            this.discoveryPlaceResult = discoveryPlaceResult;
        }

        public double? AverageRating
        {
            get { return discoveryPlaceResult.AverageRating; }
        }

        public LocationRectangle BoundingBox
        {
            // Converted through an extension method on every read, so each access yields a new
            // device-side rectangle.
            get { return discoveryPlaceResult.BoundingBox.ToDeviceLocationRectangle(); }
        }

        public ManagedCategory Category
        {
            get { return new ManagedCategory(discoveryPlaceResult.Category); }
        }

        public double? Distance
        {
            get { return discoveryPlaceResult.Distance; }
        }

        public GeoCoordinate GeoCoordinate
        {
            get { return discoveryPlaceResult.GeoCoordinate.ToDeviceGeoCoordinate(); }
        }

        public ManagedPlaceDetailsRequest PlaceDetailsRequest
        {
            get { return new ManagedPlaceDetailsRequest(discoveryPlaceResult.PlaceDetailsRequest); }
        }

        public string RefId
        {
            get { return discoveryPlaceResult.RefId; }
        }

        public override ManagedDiscoveryResultType ResultType
        {
            get { return (ManagedDiscoveryResultType)discoveryPlaceResult.ResultType; }
        }

        public bool Sponsored
        {
            get { return discoveryPlaceResult.Sponsored; }
        }

        public string Url
        {
            get { return discoveryPlaceResult.Url; }
        }

        public string Vicinity
        {
            get { return discoveryPlaceResult.Vicinity; }
        }
    }
}
