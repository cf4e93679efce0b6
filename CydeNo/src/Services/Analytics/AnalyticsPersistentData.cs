/*
 * A serializable snapshot of analytics session state: a startup time, the current page name,
 * request records per kind and an AR playback duration. It has no constructor or logic, so every
 * reference property starts null and numeric ones start at zero until set. Each property is stored
 * under the lowercase name in its DataMember, not under the property name. Renaming a property is
 * therefore harmless, but changing a Name stops data serialized under the old name from mapping
 * back.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using CydeNo.Services.Analytics;

namespace CydeNo.Services.Analytics
{
    /// <summary>
    /// The KnownType list tells a DataContract serializer which concrete types it may meet where a
    /// declared type is less specific, such as AnalyticsRequestInfo.Results, which is typed object.
    /// </summary>
    [DataContract(Name="AnalyticsState")]
    [KnownType(typeof(AnalyticsRequestInfo))]
    [KnownType(typeof(CydeNo.Services.Entities.Place.Place))]
    [KnownType(typeof(AnalyticsService.EntryPoint))]
    [KnownType(typeof(AnalyticsService.ARExitReason))]
    [KnownType(typeof(long))]
    [KnownType(typeof(int))]
    [KnownType(typeof(string))]
    [KnownType(typeof(string[]))]
    [KnownType(typeof(object))]
    [KnownType(typeof(object[]))]
    [KnownType(typeof(AnalyticsRequestInfo[]))]
    [KnownType(typeof(Dictionary<object, object>))]
    [KnownType(typeof(AnalyticsService.HACEventOutcome))]
    [KnownType(typeof(AnalyticsService.HACObjectKeys))]
    [KnownType(typeof(AnalyticsService.HACActivity))]
    [KnownType(typeof(AnalyticsService.HACLogParameters))]
    [KnownType(typeof(AnalyticsService.ActionContext))]
    public class AnalyticsPersistentData
    {
        /// <summary>
        /// A constant string, so other classes can use it as a fixed key without an instance; its
        /// value equals its name.
        /// </summary>
        public const string AnalyticsStateStorageKey = "AnalyticsStateStorageKey";

        [DataMember(Name = "startuptime")]
        public long StartupTime
        {
            get;
            set;
        }

        [DataMember(Name = "currentpagename")]
        public string CurrentPageName
        {
            get;
            set;
        }

        /// <summary>
        /// Arrays with no initializer; they stay null until assigned, so readers must check for
        /// null before indexing.
        /// </summary>
        [DataMember(Name = "placerequests")]
        public AnalyticsRequestInfo[] PlaceRequests
        {
            get;
            set;
        }

        [DataMember(Name = "recrequests")]
        public AnalyticsRequestInfo[] RecommendationRequests
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the two array properties, each of these holds a single record for its request
        /// kind.
        /// </summary>
        [DataMember(Name = "nearbyrequest")]
        public AnalyticsRequestInfo NearbyRequest
        {
            get;
            set;
        }

        [DataMember(Name = "routerequest")]
        public AnalyticsRequestInfo RouteRequest
        {
            get;
            set;
        }

        [DataMember(Name = "searchrequest")]
        public AnalyticsRequestInfo SearchRequest
        {
            get;
            set;
        }

        [DataMember(Name = "placerequest")]
        public AnalyticsRequestInfo PlaceRequest
        {
            get;
            set;
        }

        [DataMember(Name = "suggestionrequest")]
        public AnalyticsRequestInfo SuggestionRequest
        {
            get;
            set;
        }


        [DataMember(Name = "uploadphotorequest")]
        public AnalyticsRequestInfo UploadPhotoRequest
        {
            get;
            set;
        }


        [DataMember(Name = "uploadreviewrequest")]
        public AnalyticsRequestInfo UploadReviewRequest
        {
            get;
            set;
        }


        [DataMember(Name = "explorerequest")]
        public AnalyticsRequestInfo ExploreRequest
        {
            get;
            set;
        }

        [DataMember(Name = "aroundmerequest")]
        public AnalyticsRequestInfo AroundMeRequest
        {
            get;
            set;
        }

		[DataMember(Name = "aractivityinfo")]
		public AnalyticsRequestInfo ARActivityInfo
		{
			get;
			set;
		}

		[DataMember(Name = "revgeorequest")]
		public AnalyticsRequestInfo RevGeoRequest
		{
			get;
			set;
		}

		/// <summary>
		/// A double that defaults to 0; its unit is not fixed by this class.
		/// </summary>
		[DataMember(Name = "arplaybackduration")]
		public double ArPlaybackDuration
		{
			get;
			set;
		}
    }
}
