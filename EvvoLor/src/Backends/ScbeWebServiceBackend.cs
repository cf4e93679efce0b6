using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Linq;

using EvvoLor.DataModel;
using EvvoLor.Dispatch;
using EvvoLor.JsonConverter;

namespace EvvoLor.Backends
{
    internal class ScbeWebServiceBackend : ScbeBackend
    {
        private WebClient httpClient;
        private ServiceConfiguration configuration;

        //HTTP Client configuration
        private int _timeout = 30; //In seconds
        private string _userId = "";
        private string _bearerToken = null;
        private string _userCountry = null;

        /// <summary>
        /// Max number of objects the Retrieve(One|All)Page, RetrieveAll will retrieve per-request. Test using load simulator could not support SQLite full populate speed with number larger than 50 per-request
        /// </summary>
        public int RequestPageSize { get; set; }

        /// <summary>
        /// HTTP request timeout in seconds
        /// </summary>
        public int Timeout
        {
            get
            {
                return _timeout;
            }

            set
            {
                // Changing the value also updates the live HTTP client, so requests made after
                // this use the new timeout.
                if(_timeout != value)
                {
                    _timeout = value;

                    if (httpClient != null)
                    {
                        httpClient.Timeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Base64 ID of user making the request
        /// </summary>
        public string UserId
        {
            get
            {
                return _userId;
            }

            set
            {
                // The value is stored and forwarded only when it changes and an HTTP client
                // exists.
                if (_userId != value && httpClient != null)
                {
                    _userId = value;
                    httpClient.UserId = _userId;
                }
            }
        }

        /// <summary>
        /// The value will be placed into the HTTP "Authorization" Header string as follows: "Authorization": "Bearer [token]"
        /// </summary>
        public string BearerToken
        {
            get
            {
                return _bearerToken;
            }

            set
            {
                // The value is stored only when an HTTP client exists, so before that the getter
                // keeps returning the old value.
                if (_bearerToken != value && httpClient != null)
                {
                    _bearerToken = value;

                    //accessKey uses different auth token
                    if (value != null && value.Contains("Basic "))
                    {
                        httpClient.AuthenticationHeader = _bearerToken;
                    }
                    else
                    {
                        httpClient.AuthenticationHeader = "Bearer " + _bearerToken;
                    }
                }
            }
        }

        /// <summary>
        /// Optional value permitting SCBE to adjust objects returned to this user by the country of this user
        /// </summary>
        public string UserCountry
        {
            get
            {
                return _userCountry;
            }

            set
            {
                if (_userCountry != value && httpClient != null)
                {
                    _userCountry = value;
                    httpClient.UserCountry = _userCountry;
                }
            }
        }


        /// <summary>
        /// Constructor for web service backend class
        /// </summary>
        /// <param name="environment">Describes which server is being accessed - SCBE external, SCBE internal, etc</param>
        public ScbeWebServiceBackend(ScbeEnvironment environment)
        {
            // Timeout still holds its 30-second default at this point.
            httpClient = new WebClient() { Timeout = Timeout };

            //Assume the user enters something like evvolor/1.3.2.0 into the user agent
            System.Reflection.Assembly CurrentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName assembly = new System.Reflection.AssemblyName(CurrentAssembly.FullName);
            Version RunningVersion = assembly.Version;
            httpClient.UserAgent = "EvvoLor " + RunningVersion.ToString();

            // 50 is the default page size. Callers may change it later.
            RequestPageSize = 50;

            configuration = ServiceConfigurationForEnvironment(environment);
            httpClient.ServiceUrl = configuration.ServiceUrl;
            httpClient.UserId = UserId;
            httpClient.UserCountry = UserCountry;
            // The environment's Basic credentials become the starting Authorization header.
            // Environments without credentials leave it null until BearerToken is set.
            httpClient.AuthenticationHeader = configuration.AuthenticationHeader;
        }

        /// <summary>
        /// Convert the environment enum into a constant set of URLs and config options
        /// </summary>
        /// <param name="environment">The remote server environment the user wants to access</param>
        /// <returns>ServiceConfiguration the URL and credentials</returns>
        private ServiceConfiguration ServiceConfigurationForEnvironment(ScbeEnvironment environment)
        {
            ServiceConfiguration configuration = new ServiceConfiguration();

            // The default enum value is treated as the external testing environment.
            if (environment == ScbeEnvironment.ExternalTestingEnvironment || environment == default(ScbeEnvironment))
            {
                configuration.ServiceUrl = "https://staging.scbe.example/scbe/v20";
                configuration.AuthenticationHeader = "Basic YOUR_TESTING_CREDENTIALS";
            }
            else if (environment == ScbeEnvironment.QAEnvironment)
            {
                configuration.ServiceUrl = "https://qa.scbe.example/scbe/v20";
                configuration.AuthenticationHeader = "Basic YOUR_QA_CREDENTIALS";
            }
            else if (environment == ScbeEnvironment.ExternalStagingEnvironment)
            {
                configuration.ServiceUrl = "https://staging.scbe.example/scbe/v20";
            }
            else if (environment == ScbeEnvironment.ExternalProductionEnvironment)
            {
                configuration.ServiceUrl = "https://scbe.example/scbe/v20";
            }
            else
            {
                // Unlisted environments fail at construction rather than at the first request.
                throw new NotImplementedException("The server environment specified has not yet been implemented");
            }

            return configuration;
        }

        #region Interactions with HTTP backend

        public override void Register<T>(ScbeRequestHandle scbeReqHandle, T localObject, Action<ScbeResponse<T>> callback)
        {
            // Objects already holding an id are rejected unless the type marks "id" as a required
            // property. In that case the caller supplies the id.
            if (!ScbeObject.IsRequiredProperty(typeof(T), "id") && localObject.id != null)
            {
                ScbeResponseDispatcher.DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentException("Attemping to register already registered object") }, callback);
                return;
            }

            string reqPostfix;
            if (ScbeObject.IsAChild(typeof(T)))
            {
                IScbeChildObject child = (localObject as IScbeChildObject);
                // A child type needs a parent with both id and type, because both form the request
                // path.
                if (child == null || child.parent == null || String.IsNullOrEmpty(child.parent.id) || String.IsNullOrEmpty(child.parent.type))
                {
                    ScbeResponseDispatcher.DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentException("Attemping to register child datamodel without parent id or type") }, callback);
                    return;
                }
                reqPostfix = String.Format("{0}/{1}/{2}/{3}?clientTime={4}", httpClient.ServiceUrl, child.parent.type, child.parent.id, ScbeObject.ScbeTypeName(typeof(T)), Timestamp());
            }
            else
            {
                reqPostfix = String.Format("{0}/{1}?clientTime={2}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), Timestamp());
            }

            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.POST, reqPostfix);
            scbeReqHandle.WebRequest.Payload = ScbeJsonConverter.Serialize(localObject);

            httpClient.ExecuteAsync(
                scbeReqHandle.WebRequest,
                response =>
                {
                    ScbeResponse<T> scbeResponse = HttpResponseToScbeResponse<T>(response);
                    // The payload and the request are cleared once the response is converted. The
                    // handle is then returned to the caller.
                    scbeReqHandle.WebRequest.Payload = null;
                    scbeReqHandle.WebRequest = null;
                    scbeResponse.RequestHandle = scbeReqHandle;
                    ScbeResponseDispatcher.DispatchResponse(scbeResponse, callback);
                }
            );
        }

        public override void Register<T>(ScbeRequestHandle scbeReqHandle, List<T> localObjects, Action<ScbeMultiCreateResponse<T>> callback)
        {
            // Every object is checked before any request is sent, so one already registered object
            // rejects the whole list.
            foreach (T lObject in localObjects)
            {
                if (!ScbeObject.IsRequiredProperty(typeof(T), "id") && lObject.id != null)
                {
                    ScbeMultiCreateResponse<T> mcError = new ScbeMultiCreateResponse<T>();
                    mcError.ErrorException = new ArgumentException("Attemping to register already registered object");
                    mcError.Status = ScbeResponseStatus.Error;
                    ScbeResponseDispatcher.DispatchResponse(mcError, callback);
                    return;
                }

                // This runs only after the object passes the id check. An earlier object may
                // already have had instanceId set when a later object fails the check and the
                // method returns.
                lObject.instanceId = lObject.clientId;
            }

            //Prepare a single response object
            ScbeMultiCreateResponse<T> scbeMCResponse = new ScbeMultiCreateResponse<T>();

            //We should only register objects in smaller batches
            int index = 0;
            // Requests hold at most 30 objects. An empty list gives a range of 0, so one POST is
            // still sent with an empty data list.
            int range = (localObjects.Count() > 30) ? 30 : localObjects.Count();

            //Recursively post a paged multicreate request to the server
            MultiRegisterHelper<T>(scbeReqHandle, localObjects, mcResp => ScbeResponseDispatcher.DispatchResponse(mcResp, callback), scbeMCResponse, index, range);
        }

        /// <summary>
        /// Pages are delivered one at a time through pageCallback. finalCallback then reports
        /// whether every page succeeded.
        /// </summary>
        public void RetrieveEachPage<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeListResponse<T>> pageCallback, Action<bool> finalCallback, FilterOptions filter, long since) where T : ScbeObject, new()
        {
            //Recursively request each page of results from the server
            ProcessPageHelper<T>(scbeReqHandle, pageCallback, finalCallback, filter, 0, true, since);
        }

        /// <summary>
        /// A start index of 0 and a since value of -1 request every object from the beginning.
        /// </summary>
        public override void RetrieveAll<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeListResponse<T>> callback, FilterOptions filter)
        {
            List<T> remObjs = new List<T>();

            //Recursively request each page until all are retrieved
            RetrieveAllHelper<T>(scbeReqHandle,
                response => ScbeResponseDispatcher.DispatchResponse(response, callback),
                filter, remObjs, 0, -1);
        }

        /// <summary>
        /// Retrieves all DataModel objects that have been created or modified on the server since the provided timestamp (returned in the last GET request)
        /// </summary>
        /// <typeparam name="T">Data model type</typeparam>
        /// <param name="callback"></param>
        /// <param name="since"></param>
        public void RetrieveAllSince<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeListResponse<T>> callback, FilterOptions filter, long since) where T : ScbeObject, new()
        {
            // Only objects changed after "since" are fetched, except for types with a member
            // limit, which are always fetched in full.
            List<T> remObjs = new List<T>();

            RetrieveAllHelper<T>(scbeReqHandle,
                response =>
                {
                    ScbeResponseDispatcher.DispatchResponse(response, callback);
                }, filter, remObjs, 0, since
            );
        }

        public override void RetrieveById<T>(ScbeRequestHandle scbeReqHandle, string id, Action<ScbeResponse<T>> callback, FilterOptions filter = FilterOptions.None)
        {
            string request;

            // With an access key, the id is sent as the accessKey parameter, not as a path
            // segment, and no clientTime is added.
            if ((filter & FilterOptions.UseAccessKey) != 0)
            {
                //Using an SCBE Access key
                request = String.Format("{0}/{1}?accessKey={2}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), id);
            }
            else
            {
                request = String.Format("{0}/{1}/{2}?clientTime={3}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), id, Timestamp());
            }

            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.GET, request);
            httpClient.ExecuteAsync(
                scbeReqHandle.WebRequest,
                response =>
                {
                    ScbeResponse<T> scbeResponse = HttpResponseToScbeResponse<T>(response);
                    scbeReqHandle.WebRequest = null;

                    scbeResponse.RequestHandle = scbeReqHandle;
                    ScbeResponseDispatcher.DispatchResponse(scbeResponse, callback);
                }
            );
        }

        public override void Update<T>(ScbeRequestHandle scbeReqHandle, T localObject, Action<ScbeResponse<T>> callback)
        {
            string request = String.Format("{0}/{1}/{2}?clientTime={3}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), localObject.id, Timestamp());
            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.PUT, request);

            //Save a ref to the collections and clear out the member so it's not serialized
            List<string> tempCollIds = localObject.collectionId;
            localObject.collectionId = null;

            scbeReqHandle.WebRequest.Payload = ScbeJsonConverter.Serialize(localObject);

            //Restore the reference
            localObject.collectionId = tempCollIds;

            //Execute the command, transform the result into an ScbeResponse
            httpClient.ExecuteAsync(
                scbeReqHandle.WebRequest,
                response =>
                {
                    ScbeResponse<T> scbeResponse = HttpResponseToScbeResponse<T>(response);
                    scbeReqHandle.WebRequest.Payload = null;
                    scbeReqHandle.WebRequest = null;

                    scbeResponse.RequestHandle = scbeReqHandle;
                    ScbeResponseDispatcher.DispatchResponse(scbeResponse, callback);
                }
            );
        }

        public override void Delete<T>(ScbeRequestHandle scbeReqHandle, T localObject, Action<ScbeResponse> callback)
        {
            string request = String.Format("{0}/{1}/{2}?clientTime={3}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), localObject.id, Timestamp());
            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.DELETE, request);

            httpClient.ExecuteAsync(
                scbeReqHandle.WebRequest,
                response =>
                {
                    ScbeResponse scbeResponse = HttpResponseToScbeResponse(response);
                    scbeReqHandle.WebRequest = null;

                    scbeResponse.RequestHandle = scbeReqHandle;
                    ScbeResponseDispatcher.DispatchResponse(scbeResponse, callback);
                }
            );
        }

        public override void DeleteUserData<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeResponse> callback)
        {
            string request = String.Format("{0}/userData/{1}?clientTime={2}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), Timestamp());
            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.DELETE, request);

            httpClient.ExecuteAsync(
                scbeReqHandle.WebRequest,
                response =>
                {
                    ScbeResponse scbeResponse = HttpResponseToScbeResponse(response);
                    scbeReqHandle.WebRequest = null;

                    scbeResponse.RequestHandle = scbeReqHandle;
                    ScbeResponseDispatcher.DispatchResponse(scbeResponse, callback);
                }
            );
        }

        public override void AddToCollection<T>(ScbeRequestHandle scbeReqHandle, Collection localCollectionObject, T localObject, Action<ScbeResponse<T>> callback)
        {
            //If the object already belongs to this collection
            if (localObject.collectionId != null && localCollectionObject.id != null && localObject.collectionId.Contains(localCollectionObject.id))
            {
                ScbeResponseDispatcher.DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentException("Attemping to add an object to Collection that already contains this object") }, callback);
                return;
            }

            //HTTP PUT call to /<object>/<object-id>/<collection-type>/<collection-id>
            string addCallReq = String.Format("{0}/{1}/{2}/{3}/{4}?clientTime={5}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(localCollectionObject.GetType()), localCollectionObject.id, ScbeObject.ScbeTypeName(typeof(T)), localObject.id, Timestamp());
            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.PUT, addCallReq);

            httpClient.ExecuteAsync(scbeReqHandle.WebRequest,
                response =>
                {
                    var scbeResponse = HttpResponseToScbeResponse<T>(response);
                    scbeReqHandle.WebRequest = null;

                    scbeResponse.RequestHandle = scbeReqHandle;
                    ScbeResponseDispatcher.DispatchResponse(scbeResponse, callback);
                }
            );

        }

        public override void RemoveFromCollection<T>(ScbeRequestHandle scbeReqHandle, Collection localCollectionObject, T localObject, Action<ScbeResponse<T>> callback)
        {
            //If the object does not belong to the specified collection
            if (localObject.collectionId == null || (localCollectionObject.id != null && !localObject.collectionId.Contains(localCollectionObject.id)))
            {
                ScbeResponseDispatcher.DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentException("Attemping to remove an object from Collection that does not contain this object") }, callback);
                return;
            }

            //HTTP DELETE call to /<object>/<object-id>/<collection-type>/<collection-id>
            string removeCallReq = String.Format("{0}/{1}/{2}/{3}/{4}?clientTime={5}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(localCollectionObject.GetType()), localCollectionObject.id, ScbeObject.ScbeTypeName(typeof(T)), localObject.id, Timestamp());
            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.DELETE, removeCallReq);

            httpClient.ExecuteAsync(scbeReqHandle.WebRequest,
                response =>
                {
                    var scbeResponse = HttpResponseToScbeResponse<T>(response);
                    scbeReqHandle.WebRequest = null;

                    scbeResponse.RequestHandle = scbeReqHandle;
                    ScbeResponseDispatcher.DispatchResponse(scbeResponse, callback);
                }
            );
        }

        #endregion


        #region Helper functions

        //Copy all of the properties from the HttpResponse to the ScbeResponse
        internal static void HttpResponseStatusToScbeResponse(HttpResponse httpResponse, ScbeResponse scbeResponse)
        {
            scbeResponse.Status = httpResponse.Status;
            scbeResponse.ErrorException = httpResponse.ErrorException;
            scbeResponse.ErrorMessage = httpResponse.ErrorMessage;

            scbeResponse.ServerErrorCode = httpResponse.ServerErrorCode;
            scbeResponse.ServerErrorMessage = httpResponse.ServerErrorMessage;

            scbeResponse.HttpStatusCode = httpResponse.HttpStatusCode;
            scbeResponse.HttpStatusDescription = httpResponse.HttpStatusDescription;
        }

        //Copy all of the properties from the HttpResponse to the ScbeResponse
        private static ScbeResponse HttpResponseToScbeResponse(HttpResponse httpResponse)
        {
            ScbeResponse scbeResponse = new ScbeResponse();
            HttpResponseStatusToScbeResponse(httpResponse, scbeResponse);
            httpResponse = null; //Free Memory
            return scbeResponse;
        }

        //Copy all of the properties from the HttpResponse to the ScbeResponse
        private static ScbeResponse<T> HttpResponseToScbeResponse<T>(HttpResponse httpResponse) where T : ScbeObject, new()
        {
            ScbeResponse<T> scbeResponse = new ScbeResponse<T>();
            HttpResponseStatusToScbeResponse(httpResponse, scbeResponse);

            //Continue if request was successful
            if (scbeResponse.Status == ScbeResponseStatus.Completed)
            {
                try
                {
                    scbeResponse.Data = ScbeJsonConverter.Deserialize<T>(httpResponse.ResponseData);
                    httpResponse.ResponseData = null;   //Free memory
                }
                catch (Exception thrown)
                {
                    scbeResponse.Status = ScbeResponseStatus.Error;
                    scbeResponse.ErrorException = thrown;
                    scbeResponse.ErrorMessage = thrown.Message;
                }
            }

            httpResponse = null; //Free memory

            return scbeResponse;
        }

        //Copy all of the properties from the HttpResponse to the ScbeListResponse
        private static ScbeListResponse<T> HttpResponseToScbeListResponse<T>(HttpResponse httpResponse) where T : ScbeObject, new()
        {
            ScbeListStructure<T> listStructure = null;
            ScbeListResponse<T> scbeResponse = new ScbeListResponse<T>();
            HttpResponseStatusToScbeResponse(httpResponse, scbeResponse);

            //Continue if request was successful
            if (scbeResponse.Status == ScbeResponseStatus.Completed)
            {
                try
                {
                    listStructure = ScbeJsonConverter.Deserialize<ScbeListStructure<T>>(httpResponse.ResponseData);
                    httpResponse.ResponseData = null;   //Clear memory

                    scbeResponse.Count = listStructure.count;
                    scbeResponse.StartIndex = listStructure.startIndex;
                    scbeResponse.Total = listStructure.total;
                    scbeResponse.Data = listStructure.data;

                    listStructure = null;
                }
                catch (Exception thrown)
                {
                    scbeResponse.Status = ScbeResponseStatus.Error;
                    scbeResponse.ErrorException = thrown;
                    scbeResponse.ErrorMessage = thrown.Message;
                }
            }

            httpResponse = null; //Free memory

            return scbeResponse;
        }

        //Copy all of the properties from the HttpResponse to the ScbeMultiPostListResponse
        private static ScbeMultiCreateResponse<T> HttpResponseToScbeMultiPostListResponse<T>(HttpResponse httpResponse) where T : ScbeObject, new()
        {
            ScbeMultiCreateResponseStructure<T> mcListStructure = null;
            ScbeMultiCreateResponse<T> scbeResponse = new ScbeMultiCreateResponse<T>();
            HttpResponseStatusToScbeResponse(httpResponse, scbeResponse);

            //Continue if request was successful
            if (scbeResponse.Status == ScbeResponseStatus.Completed)
            {
                try
                {
                    mcListStructure = ScbeJsonConverter.Deserialize<ScbeMultiCreateResponseStructure<T>>(httpResponse.ResponseData);
                    httpResponse.ResponseData = null;   //Clear memory

                    scbeResponse.Data = mcListStructure.data;
                    scbeResponse.Errors = mcListStructure.errors;

                    mcListStructure = null;
                }
                catch (Exception thrown)
                {
                    scbeResponse.Status = ScbeResponseStatus.Error;
                    scbeResponse.ErrorException = thrown;
                    scbeResponse.ErrorMessage = thrown.Message;
                }
            }

            httpResponse = null; //Free memory

            return scbeResponse;
        }

        /// <summary>
        /// Calculates the current time since the EPOCH in Milliseconds
        /// </summary>
        /// <returns>Time since epoch in Milliseconds</returns>
        public static long Timestamp()
        {
            // 621355968000000000 is the number of .NET ticks from year 1 to 1970-01-01 UTC. One
            // millisecond is 10,000 ticks, so the result is Unix time in milliseconds.
            return (DateTime.UtcNow.Ticks - 621355968000000000) / 10000;
        }

        /// <summary>
        /// The whole string is percent-encoded, including '=' and '&amp;'.
        /// </summary>
        private string EscapeQueryString(string query)
        {
            return Uri.EscapeDataString(query);
        }

        /// <summary>
        /// Perform an HTTP request for a single page of data.
        /// </summary>
        /// <typeparam name="T">Type of data being requests</typeparam>
        /// <param name="callback">function callback(ScbeListResponse(Of T) response, Boolean hasNextPage) - Intended to be private outside this class</param>
        /// <param name="startIndex">Start retrieval from this index</param>
        /// <returns></returns>
        private void RetrievePageHelper<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeListResponse<T>, bool> callback, FilterOptions filter, int pageSize, int startIndex, long sinceTime) where T : ScbeObject, new()
        {
            string reqPostfix;

            if ((filter & FilterOptions.UseAccessKey) != 0)
            {
                //Using an SCBE Access key
                //GET /<type>?q=something=value&startIndex=2&count=5
                reqPostfix = String.Format("{0}/{1}?q=collectionId=env-accessKey&accessKey={2}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), ScbeClient.accessKeyFilterId);
            }
            else if ((filter & FilterOptions.ChildOfParent) != 0 && ScbeObject.IsAChild(typeof(T)))
            {
                reqPostfix = String.Format("{0}/{1}/{2}/{3}?", httpClient.ServiceUrl, ScbeClient.parentFilterType, ScbeClient.parentFilterId, ScbeObject.ScbeTypeName(typeof(T)));
            }
            else
            {
                //GET /<type>?q=something=value&startIndex=2&count=5
                reqPostfix = String.Format("{0}/{1}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)));

                string query = "creatorId=" + UserId;

                if ((filter & FilterOptions.Deleted) != 0)
                {
                    query += "&deleted=false";
                }

                // The query value is escaped as a whole, so the '=' and '&' inside it travel as
                // part of the q parameter.
                reqPostfix = String.Format("{0}?q={1}", reqPostfix, EscapeQueryString(query));
            }

            // Paging and clientTime parameters are appended with '&'. Each branch above therefore
            // ends its URL with a query already started: "?q=...", "?accessKey=..." or a bare "?".
            reqPostfix = String.Format("{0}&startIndex={1}&count={2}&clientTime={3}", reqPostfix, startIndex, pageSize, Timestamp());

            // since is added only when positive. Passing 0, or -1 from a missing Date header,
            // requests everything.
            if (sinceTime > 0)
            {
                //Note that this should be !urlencoded!
                reqPostfix = String.Format("{0}&since={1}", reqPostfix, sinceTime);
            }

            Uri httpLocation = new Uri(reqPostfix, UriKind.Absolute);

            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.GET, httpLocation);
            httpClient.ExecuteAsync(
                scbeReqHandle.WebRequest,
                response =>
                {
                    ScbeListResponse<T> scbeResponse = HttpResponseToScbeListResponse<T>(response);
                    scbeReqHandle.WebRequest = null;

                    scbeResponse.RequestHandle = scbeReqHandle;

                    //Continue if request was successful
                    if (scbeResponse.Status != ScbeResponseStatus.Completed)
                    {
                        scbeResponse.ErrorMessage = String.Format("Failed to retrieve {0} list : {1}, ", typeof(T).Name, scbeResponse.HttpStatusDescription);
                        callback(scbeResponse, false);
                    }
                    else if (callback != null)
                    {
                        scbeResponse.Status = ScbeResponseStatus.Completed;
                        // The server's Date header, not the device clock, sets the timestamp. It
                        // is -1 when the header is absent.
                        scbeResponse.Timestamp = LastSyncTimeHttp(response);
                        scbeResponse.Data = scbeResponse.Data ?? new List<T>();
                        response = null; //Free memory

                        //True if there is (or may be) another page to retrieve after this one
                        bool hasNextPage = false;
                        if (pageSize > 1)
                        {
                            //If (number retrieved) + (index start) is less that the total, there are [probably*] more results
                            // * Since this page can return < the PageSize, the results are inconclusive unless count<pageSize
                            hasNextPage = ((startIndex + pageSize) < scbeResponse.Total);
                        }

                        callback(scbeResponse, hasNextPage);
                    }
                }
            );
        }

        /// <summary>
        /// Helper function used by RetrieveAll(AndThenSince) that uses the RetrievePageHelper to recursively download data until all available data is available
        /// </summary>
        /// <typeparam name="T">Data model type</typeparam>
        /// <param name="callback"></param>
        /// <param name="remObjs">List of objects already downloaded, others being added</param>
        /// <param name="startIndex">Recursive request start index</param>
        /// <param name="sinceTime">A timestamp to filter by as returned by an earlier HTTP request</param>
        private void RetrieveAllHelper<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeListResponse<T>> callback, FilterOptions filter, List<T> remObjs, int startIndex, long sinceTime) where T : ScbeObject, new()
        {
            // Types with a member limit are always fetched in full. Any since filter is dropped
            // for them.
            int memLimit = ScbeObject.GetMemberLimit(typeof(T));

            if (memLimit > 0)
            {
                sinceTime = 0;
            }

            // The page size is the member limit when that limit is positive and smaller than
            // RequestPageSize, and RequestPageSize otherwise. For example, a limit of 25 with a
            // page size of 50 requests 25 per page.
            int thisRequestPageSize = ((memLimit > 0) && (memLimit < RequestPageSize)) ? memLimit : RequestPageSize;

            RetrievePageHelper<T>(scbeReqHandle, (response, hasMore) =>
            {
                //Add any objects retrieved to remObjs
                if (response.Data != null)
                {
                    foreach (T respDataObj in response.Data)
                    {
                        // Objects already collected with the same id are skipped, so overlapping
                        // pages never add duplicates.
                        if (!remObjs.Any(r => r.id == respDataObj.id))
                        {
                            remObjs.Add(respDataObj);
                        }
                    }
                }

                if (hasMore)
                {
                    // With a member limit set, a full page of exactly memLimit items ends the
                    // download even when the total suggests more.
                    if ((memLimit == 0) || (response.Data.Count < memLimit))
                    {
                        //We have more items to recursively download before calling the final call back
                        // 
                        //however: assuming we are working in member-permissions and the memLimit is smaller 
                        //than the request's page size, then we've downloaded at least 25 invalid objects
                        //and we can assume we are done downloading only if the request does not return 
                        //the specified member size.
                        RetrieveAllHelper<T>(scbeReqHandle, callback, filter, remObjs, startIndex + thisRequestPageSize, sinceTime);
                        return;
                    }
                }

                //We've downloaded all of the data
                response.Data = remObjs;
                callback(response);
            }, filter, thisRequestPageSize, startIndex, sinceTime);
        }

        /// <summary>
        /// Helper function used by RetrieveEachPage that uses the RetrievePageHelper to recursively download data until all available data is downloadable
        /// </summary>
        /// <typeparam name="T">Data model type</typeparam>
        /// <param name="pageCallback">The callback used after every page of data is retrieved</param>
        /// <param name="finalCallback">The callback used when all data has been retrieved (or an error occured)</param>
        /// <param name="success">There is a fatal error if the request for the page of data fails. This is returned in the callback.</param>
        /// <param name="startIndex">Recursive request start index</param>
        /// <param name="sinceTime">A timestamp to filter by as returned by an earlier HTTP request</param>
        protected void ProcessPageHelper<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeListResponse<T>> pageCallback, Action<bool> finalCallback, FilterOptions filter, int startIndex, bool success, long sinceTime) where T : ScbeObject, new()
        {
            int memLimit = ScbeObject.GetMemberLimit(typeof(T));

            int thisRequestPageSize = ((memLimit > 0) && (memLimit < RequestPageSize)) ? memLimit : RequestPageSize;

            RetrievePageHelper<T>(scbeReqHandle, (response, hasNextPage) =>
            {
                // The page callback runs for every page, failed ones included, before paging
                // continues.
                pageCallback(response);

                if (response.Status != ScbeResponseStatus.Completed)
                {
                    // Once any page fails, success stays false for the rest of the run, because
                    // the flag is passed into each following call.
                    success = false;
                }

                if (hasNextPage)
                {
                    //Request the next page recursively
                    ProcessPageHelper<T>(scbeReqHandle, pageCallback, finalCallback, filter, startIndex + thisRequestPageSize, success, sinceTime);
                    return;
                }

                finalCallback(success);
            }, filter, thisRequestPageSize, startIndex, sinceTime);
        }

        /// <summary>
        /// Calculates the time in milliseconds since epoch
        /// </summary>
        /// <param name="response">HttpResponse holding the server's Date header</param>
        /// <returns>The time in milliseconds since epoch</returns>
        private long LastSyncTimeHttp(HttpResponse response)
        {
            if (!String.IsNullOrEmpty(response.DateHeader))
            {
                IFormatProvider culture = new System.Globalization.CultureInfo("en-US");
                var DateParsed = DateTime.Parse(response.DateHeader, culture);
                // This uses the same epoch conversion as Timestamp(). The header is parsed with
                // the en-US culture so the date format does not depend on the device's locale.
                return (DateParsed.ToUniversalTime().Ticks - 621355968000000000) / 10000;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Recursively makes POST requests for every "index" number of items in localObjects
        /// </summary>
        /// <typeparam name="T">Data model type</typeparam>
        /// <param name="localObjects">A list of objects to be uploaded to the server</param>
        /// <param name="callback">The callback used after every page of data is retrieved</param>
        /// <param name="scbeMCResponse">Contains everything the user needs to know about the object: ID, error data</param>
        /// <param name="index">The index into localObjects to use. Should be a multiple of 30</param>
        /// <param name="range">The range to use from index. Should be 30 unless there are less that 30 remaining objects in the set</param>
        private void MultiRegisterHelper<T>(ScbeRequestHandle scbeReqHandle, List<T> localObjects, Action<ScbeMultiCreateResponse<T>> callback, ScbeMultiCreateResponse<T> scbeMCResponse, int index, int range) where T : ScbeObject, new()
        {
            string request = String.Format("{0}/{1}?clientTime={2}", httpClient.ServiceUrl, ScbeObject.ScbeTypeName(typeof(T)), Timestamp());
            scbeReqHandle.WebRequest = httpClient.CreateWebRequest(Method.POST, request);

            //Json encode into the data data structure rather than encode just the object
            ScbeMultiCreateRequestStructure<T> reqStructure = new ScbeMultiCreateRequestStructure<T>();
            // GetRange copies only this batch. Index plus range must stay within the list, which
            // the range calculation in the caller and below keeps true.
            reqStructure.data = localObjects.GetRange(index, range);

            scbeReqHandle.WebRequest.Payload = ScbeJsonConverter.Serialize(reqStructure);

            httpClient.ExecuteAsync(
                scbeReqHandle.WebRequest,
                response =>
                {
                    ScbeMultiCreateResponse<T> scbeResponse = HttpResponseToScbeMultiPostListResponse<T>(response);
                    response = null;
                    scbeReqHandle.WebRequest = null;

                    scbeMCResponse.RequestHandle = scbeReqHandle;

                    //If the object is new status is set to Completed. If request for one of the subsequent 30-item requests fails, 
                    // the error status will be retained and the intermediary errors will not be overritten - what is returned to the user
                    if ((scbeMCResponse.Status != scbeResponse.Status && scbeMCResponse.Status == 0) || scbeResponse.Status != ScbeResponseStatus.Completed)
                    {
                        scbeMCResponse.Status = scbeResponse.Status;
                        scbeMCResponse.ErrorException = scbeResponse.ErrorException;
                        scbeMCResponse.ErrorMessage = scbeResponse.ErrorMessage;
                        scbeMCResponse.ServerErrorCode = scbeResponse.ServerErrorCode;
                        scbeMCResponse.ServerErrorMessage = scbeResponse.ServerErrorMessage;
                        scbeMCResponse.HttpStatusCode = scbeResponse.HttpStatusCode;
                        scbeMCResponse.HttpStatusDescription = scbeResponse.HttpStatusDescription;
                    }


                    if (scbeResponse.Data != null)
                    {
                        // Results from each batch are appended to one shared response, so the
                        // caller gets the data and errors for every batch in a single callback.
                        scbeMCResponse.Data.AddRange(scbeResponse.Data);
                    }

                    if (scbeResponse.Errors != null)
                    {
                        scbeMCResponse.Errors.AddRange(scbeResponse.Errors);
                    }

                    //Progress onto the next part of the localObjects list that needs to be POST'ed
                    index += range;

                    if ((localObjects.Count() - index) > 30)
                    {
                        range = 30;
                    }
                    else
                    {
                        range = localObjects.Count() - index;
                    }

                    // Each batch is posted only after the previous response arrives, so batches
                    // never run in parallel and the results keep the input order.
                    if (index < localObjects.Count())
                    {
                        MultiRegisterHelper<T>(scbeReqHandle, localObjects, callback, scbeMCResponse, index, range);
                        return;
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(scbeMCResponse);
                        }
                    }
                }
            );
        }

        #endregion
    }
}
