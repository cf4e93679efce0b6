/*
 * Records one analytics request as a data contract: a Guid handle, the query text, a suggestion
 * rank, untyped results and a context string, plus a start time and a per-session count.
 */
using System;
using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Analytics
{
    [DataContract(Name = "AnalyticsRequestInfo")]
    [KnownType(typeof(long))]
    [KnownType(typeof(SearchResult[]))]
    [KnownType(typeof(SearchResult))]
    [KnownType(typeof(Guid))]
    [KnownType(typeof(int))]
    [KnownType(typeof(string))]
    [KnownType(typeof(string[]))]
    public class AnalyticsRequestInfo
    {
        /// <summary>
        /// Sets sentinel defaults: rank -1, empty Guid, empty query, count 0 and no results;
        /// Context is left null. DataContract deserialization does not run constructors, so these
        /// defaults hold only for instances made with new.
        /// </summary>
        public AnalyticsRequestInfo()
        {
            this.SuggestionRank = -1;
            this.Handle = Guid.Empty;
            this.StartRequestTime = DateTime.MinValue;
            this.Results = null;
            this.RequestQuery = String.Empty;
            this.RequestsThisSession = 0;
        }

        /// <summary>
        /// This property has no DataMember, so it is not written on serialization. A deserialized
        /// instance holds default(DateTime).
        /// </summary>
        public DateTime StartRequestTime 
        {
            get; 
            set; 
        }

        [DataMember(Name = "requeststhissession")]
        public int RequestsThisSession
        {
            get;
            set;
        }

        [DataMember(Name = "handle")]
        public Guid Handle 
        {
            get; 
            set; 
        }

        [DataMember(Name = "requestquery")]
        public String RequestQuery 
        {
            get; 
            set; 
        }

        [DataMember(Name = "suggestionrank")]
        public int SuggestionRank
        {
            get; 
            set; 
        }

        /// <summary>
        /// Typed object; the KnownType entries let this carry values such as a SearchResult or a
        /// SearchResult array.
        /// </summary>
        [DataMember(Name = "results")]
        public object Results
        {
            get; 
            set; 
        }

		[DataMember(Name = "context")]
        public string Context
        {
            get; 
            set; 
        }
    }
}
