using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

namespace EvvoLor
{
    /// <summary>
    /// Type representing a pending server request.  Allows the client to subsequently abort
    /// the request.
    /// </summary>
    public class ScbeRequestHandle
    {
        /// <summary>
        /// Package-internal use.  Contains the native web request handle.
        /// </summary>
        internal Backends.WebRequest WebRequest { get; set; }

        /// <summary>
        /// Aborts the given server request (informs server that request is no longer needed)
        /// and cancels the delegate callback.
        /// </summary>
        public void Abort()
        {
            // Null until the package attaches the native request, so aborting before the request
            // is sent does nothing.
            if (WebRequest != null)
            {
                WebRequest.Abort();
            }
        }
    }

    /// <summary>
    /// Response structure for completion of server calls that return one object.
    /// </summary>
    public class ScbeResponse<T> : ScbeResponse
    {
        /// <summary>
        /// A MelsanorObject that was returned as a server response.
        /// </summary>
        public T Data { get; set; }
    }

    /// <summary>
    /// Response structure for completion of server calls that return a list of objects.
    /// </summary>
    public class ScbeListResponse<T> : ScbeResponse
    {
        /// <summary>
        /// Creates a response with an empty list.
        /// </summary>
        public ScbeListResponse()
        {
            // Starts non-null so callers can enumerate Data even when the server returned no
            // elements.
            this.Data = new List<T>();
        }

        /// <summary>
        /// Server responses may be paginated with a max count.  This is the true total of all
        /// elements that could be returned (even if count clamps it).
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// The starting index that is being returned in this response. Will default to zero if not paginating
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// The number of elements that are being returned in this list.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// List of MelsanorObjects that were returned as a server response.
        /// </summary>
        public List<T> Data { get; set; }
    }

    /// <summary>
    /// Response structure for completion of synchronization server methods.  A successful synchronization
    /// call will retrieve server changes to the dataobject in either the creates, updates, or deletes lists
    /// depending on what happened to the data object on the server.
    /// </summary>
    public class ScbeSynchronizeResponse<T> : ScbeResponse
    {
        /// <summary>
        /// Create an empty response
        /// </summary>
		public ScbeSynchronizeResponse() : this(null)
        {
        }

        /// <summary>
        /// Create a response from an existing basic response object
        /// </summary>
        /// <param name="other">The server response that initiated the operation on which this response object is based</param>
        public ScbeSynchronizeResponse(ScbeResponse other)
            : base(other)
        {
            // Only another synchronize response of the same element type carries lists to share;
            // any other response, or null, yields three fresh empty lists.
            var copy = other as ScbeSynchronizeResponse<T>;
            if (copy == null)
            {
                // Never left null, so callers can iterate New, Updated and Deleted without
                // checking.
                this.New = new List<T>();
                this.Updated = new List<T>();
                this.Deleted = new List<T>();
            }
            else
            {
                // The lists are shared by reference, not copied, so changes through either
                // response show in both.
                this.New = copy.New;
                this.Updated = copy.Updated;
                this.Deleted = copy.Deleted;
            }
        }

        /// <summary>
        /// A list of objects that the server created during the synchronization call.
        /// </summary>
        public List<T> New { get; set; }

        /// <summary>
        /// A list of objects that the server updated since the last synchronized time.
        /// </summary>
        public List<T> Updated { get; set; }

        /// <summary>
        /// A list of objects that the server deleted since the last syncronized time.
        /// </summary>
        public List<T> Deleted { get; set; }

        /// <summary>
        /// Copies the other response (or starts empty when it is null) for the sender.
        /// </summary>
        public ScbeSynchronizeResponse(object sender, ScbeResponse other)
            : this(other)
        {
        }

        /// <summary>
        /// True when the synchronization did not complete.
        /// </summary>
        public bool IsError
        {
            get { return Status != ScbeResponseStatus.Completed || ErrorException != null; }
        }

        /// <summary>
        /// The errors met, one for the response's exception when there is one.
        /// </summary>
        public List<ScbeResponseError> ResponseErrors
        {
            get
            {
                var errors = new List<ScbeResponseError>();
                if (ErrorException != null)
                {
                    errors.Add(new ScbeResponseError { Exception = ErrorException, Message = LastErrorMessage });
                }
                return errors;
            }
        }

        /// <summary>
        /// The error message, else the message of the response's exception.
        /// </summary>
        public string LastErrorMessage
        {
            get { return ErrorMessage ?? (ErrorException == null ? null : ErrorException.Message); }
        }

        /// <summary>
        /// The new, updated and deleted objects by client id (a later list wins).
        /// </summary>
        public Dictionary<string, T> ScbeDictionary
        {
            get
            {
                var all = new Dictionary<string, T>();
                foreach (var item in New.Concat(Updated).Concat(Deleted))
                {
                    var scbeObject = item as EvvoLor.DataModel.ScbeObject;
                    if (scbeObject != null && scbeObject.clientId != null)
                    {
                        all[scbeObject.clientId] = item;
                    }
                }
                return all;
            }
        }
    }

    /// <summary>
    /// different error conditions for multicreate operations
    /// </summary>
    [DataContract]
	public class MelsanorMultiCreateAggrError
	{
		/// <summary>
		/// the attribute that triggered the error
		/// </summary>
		[DataMember]
		public string attributeName
		{
			// Lower-case member names are kept as they stand; DataContractSerializer matches them
			// to the serialized field names.
			get;
			set;
		}

		/// <summary>
		/// the reason for the error
		/// </summary>
		[DataMember]
		public string description
		{
			get;
			set;
		}

		/// <summary>
		/// an object that was impacted by the current error
		/// </summary>
		[DataMember]
		public string offendingPropertyName
		{
			get;
			set;
		}
	}

    /// <summary>
    /// error type from a multicreate operation
    /// </summary>
    [DataContract]
	public class MelsanorMultiCreateError
	{
		/// <summary>
		/// the http response code that corresponds to the response
		/// </summary>
		[DataMember]
		public int responseCode
		{
			// Per-item status for one failed element of a multi-create call.
			get;
			set;
		}

		/// <summary>
		/// Instance id, may be empty depending on the response
		/// </summary>
		[DataMember]
		public string instanceId
		{
			get;
			set;
		}

		/// <summary>
		/// a short error code defined by the server
		/// </summary>
		[DataMember]
		public string errorCode
		{
			get;
			set;
		}

		/// <summary>
		/// the server may provide errors relating to other parts of the object
		/// this property will contain those errors, if any were generated
		/// </summary>
		[DataMember]
		public List<MelsanorMultiCreateAggrError> aggregateErrors
		{
			// May be null when the reply carries no such member, since only the constructor of the
			// response, not this type, creates lists.
			get;
			set;
		}
	}

    /// <summary>
    /// Response structure from multi create call
    /// </summary>
    public class ScbeMultiCreateResponse<T> : ScbeResponse
    {
        /// <summary>
        /// Initialize the lists
        /// </summary>
        public ScbeMultiCreateResponse()
        {
            // Both lists start empty so a call with no failures leaves Errors empty rather than
            // null.
            this.Data = new List<T>();
            this.Errors = new List<MelsanorMultiCreateError>();
        }

        /// <summary>
        /// List of MelsanorObjects that were returned as a server response.
        /// </summary>
        public List<T> Data { get; set; }

        /// <summary>
        /// Errors
        /// </summary>
        public List<MelsanorMultiCreateError> Errors { get; set; }
    }

    /// <summary>
    /// One error met while synchronizing.
    /// </summary>
    public class ScbeResponseError
    {
        public Exception Exception { get; set; }

        public string Message { get; set; }
    }
}
