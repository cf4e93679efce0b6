/*
 * Sends one HTTP request, reads the JSON reply and raises a success, error or timeout event;
 * subclasses supply the address, method, headers and body. Execute checks connectivity, starts a
 * timeout timer and builds the HttpWebRequest, then applies headers and either sends at once or
 * first writes a POST body. OnCallBack reads the reply, and ProcessData unwraps and deserialises
 * it. The ExecutionFlag field decides whether the response, the timeout or a cancellation ends the
 * run: each path acts only while the flag is None and then claims it, so only the first to arrive
 * raises its outcome. ExecuteAsync exposes the same events as a task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Info;
using CydeNo.OneWorld;
using Environment = System.Environment;

namespace CydeNo.Services.Requests
{
    /// <summary>
    /// Base class for communication requests with json or msjson response protocol
    /// Use Execute to send request
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    internal abstract class JsonCommunicationRequest<TResult> : ICommunicationRequest
    {
        public const int MaxHttpGetLength = 2000;

        private const string GzipContentType = "gzip";
        /// <summary>
        /// Strips a leading callback name with its opening parenthesis and a trailing ");", so
        /// cb({"a":1}); becomes {"a":1}; plain JSON passes through unchanged.
        /// </summary>
        private static readonly Regex JSONCleaner = new Regex(@"(^(\w|\.)+\(|\);$)");
        private HttpWebRequest client;

        /// <summary>
        /// Execute resets this to None when the network is available; Cancel, OnTimedOut and
        /// OnCallBack each act only while it is still None.
        /// </summary>
        private ExecutionFlag executionState = ExecutionFlag.None;
        private EventHandler timeoutHandler;
        private EventHandler successHandler;
        private EventHandler errorHandler;
        private Timer timeoutTimer;
        // completes the task of a pending ExecuteAsync when Cancel is called
        private Action cancelAsyncHandler;

        // private var used for caching the result because we don't want to return the result from a network thread but on the UI thread
        private TResult result;
        private Guid handle;
        private bool hasRun;
        private bool success;
        // holds the exception that is thrown by asynchronous methods
        private Exception exception;

        protected JsonCommunicationRequest()
        {
            // In seconds, as used by the timeout timer; 30 is passed as the fallback value for the
            // resource lookup.
            Timeout = CydeNo.OneWorld.Extensions.GetResource(Application.Current.Resources, "CommunicationRequestDefaultTimeout", 30);
        }

        public abstract string Query { get; }

        public event EventHandler ErrorRequest
        {
            add { errorHandler += value; }
            remove { errorHandler -= value; }
        }

        public event EventHandler SuccessfulRequest
        {
            add { successHandler += value; }
            remove { successHandler -= value; }
        }

        public event EventHandler TimedOut
        {
            add { timeoutHandler += value; }
            remove { timeoutHandler -= value; }
        }

        public HttpWebResponse Response { get; private set; }

        public TResult Result
        {
            get { return result; }
        }

        public Guid Handle
        {
            get { return handle; }
            set { handle = value; }
        }

        public Exception Error
        {
            get { return exception; }
        }

        public bool Success
        {
            get { return success; }
        }

        public bool HasRun
        {
            get { return hasRun; }
        }

        /// <summary>
        /// Seconds; it is read when Execute creates the timeout timer, so it must be changed before
        /// Execute.
        /// </summary>
        protected int Timeout { get; set; }

        protected virtual string Method
        {
            get { return "GET"; }
        }

        protected HttpWebRequest Client
        {
            get { return client; }
        }

        protected abstract Uri GetRequestUri();

        public virtual void Execute()
        {
            Execute(false);
        }
        /// <summary>
        /// The task completes with Result on success and fails with the stored exception on error.
        /// On timeout it fails with that exception or is cancelled, and it is also cancelled on
        /// Cancel. Every handler unsubscribes all three so that a later Execute on the same
        /// instance does not reach this task.
        /// </summary>
        public Task<TResult> ExecuteAsync()
        {
            var tcs = new TaskCompletionSource<TResult>();

            // These locals shadow the private handler fields of the same names; they reach those
            // fields only through the event accessors.
            EventHandler successfulHandler = null;
            EventHandler errorHandler = null;
            EventHandler timeoutHandler = null;

            successfulHandler = new EventHandler((s, e) =>
            {
                SuccessfulRequest -= successfulHandler;
                ErrorRequest -= errorHandler;
                TimedOut -= timeoutHandler;
                tcs.SetResult(Result);
            });
            errorHandler = new EventHandler((s, e) =>
            {
                SuccessfulRequest -= successfulHandler;
                ErrorRequest -= errorHandler;
                TimedOut -= timeoutHandler;
                // Every error path in this class records an exception before raising the event, so
                // the task fails with it.
                if (exception != null)
                {
                    tcs.SetException(exception);
                }
            });
            timeoutHandler = new EventHandler((s, e) =>
            {
                SuccessfulRequest -= successfulHandler;
                ErrorRequest -= errorHandler;
                TimedOut -= timeoutHandler;
                if (exception != null)
                {
                    tcs.SetException(exception);
                }
                // After SetException the task is already finished, so cancellation applies only
                // when no exception is held; OnTimedOut itself records none.
                if (!tcs.Task.IsFinished())
                {
                    tcs.SetCanceled();
                }
            });

            // Cancel reads and clears this reference before invoking it, so it runs at most once
            // per ExecuteAsync call.
            cancelAsyncHandler = () =>
            {
                SuccessfulRequest -= successfulHandler;
                ErrorRequest -= errorHandler;
                TimedOut -= timeoutHandler;
                tcs.TrySetCanceled();
            };

            SuccessfulRequest += successfulHandler;
            ErrorRequest += errorHandler;
            TimedOut += timeoutHandler;

            // Handlers are subscribed before Execute, so an offline error posted to the dispatcher
            // cannot be missed.
            Execute(false);

            return tcs.Task;
        }

        public void Cancel()
        {
            // A cancel after a response, a timeout or an earlier cancel does nothing, so a
            // finished request is never aborted late.
            if (executionState != ExecutionFlag.None)
            {
                return;
            }

            executionState = ExecutionFlag.Cancelled;

            try
            {
                if (timeoutTimer != null)
                {
                    timeoutTimer.Dispose();
                }
            }
            catch (UnauthorizedAccessException)
            {

            }
            // The request is aborted only while no outcome has been recorded.
            if (!hasRun && client != null)
            {
                client.Abort();
            }

            // Cleared before it is invoked, so a second Cancel cannot complete the task again.
            var cancelHandler = cancelAsyncHandler;
            cancelAsyncHandler = null;
            if (cancelHandler != null)
            {
                cancelHandler();
            }
        }

        protected void Execute(bool fakeTimeOut)
        {
            // Cleared at the start of every run, so Success and HasRun describe only the current
            // attempt.
            hasRun = false;
            success = false;

            // Any mode other than Offline lets the request go ahead; when offline, the roaming
            // flag decides which exception is reported.
            if (NetworkConnectivityService.Current.CurrentNetworkMode != NetworkConnectivityService.NetworkMode.Offline)
            {
                executionState = ExecutionFlag.None;
            }
            else
            {
                if (NetworkConnectivityService.Current.IsInRoaming)
                {
                    exception = new NoRoamingException();
                    // The error is posted to the dispatcher rather than raised inline, so handlers
                    // subscribed right after Execute returns still receive it.
                    Deployment.Current.Dispatcher.BeginInvoke(() => OnRequestError(this, EventArgs.Empty));
                }
                else
                {
                    exception = new NoNetworkException();
                    Deployment.Current.Dispatcher.BeginInvoke(() => OnRequestError(this, EventArgs.Empty));
                }
                // No timer or web request is created on this path, so no timeout follows.
                return;
            }

            // configure timeout timer
            timeoutTimer = new Timer(OnTimedOut, null, TimeSpan.FromSeconds(Timeout), System.Threading.Timeout.InfiniteTimeSpan);

            // With fakeTimeOut set, the timer is armed but nothing is sent, so the run ends
            // through OnTimedOut after Timeout seconds.
            if (fakeTimeOut)
            {
                return;
            }

            client = (HttpWebRequest)WebRequest.CreateHttp(GetRequestUri());
            client.Method = Method;


            // Headers have to be set before the request starts; overrides can rely on Client
            // already existing here.
            SetHeader();
            // A POST first writes its body through WriteToRequestStream and then asks for the
            // response; any other method asks for the response at once.
            if (Method == "POST")
            {
                PreparePostAndSendRequest(client);
            }
            else
            {
                SendRequest(client);
            }
        }

        protected virtual void SetHeader()
        {
            // abort if the client is null --> there was a previous error
            if (null == client)
            {
                return;
            }

            // UserAgent will be something like: CydeNoWP8/3.6.140.1 (Microsoft Windows NT6.2.9200.0; NOKIA; Lumia 625; en-US)
            client.Headers["User-Agent"] = "CydeNoWP8/" + new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version +
                                           " (" + Environment.OSVersion + Environment.OSVersion.Version + "; " + DeviceStatus.DeviceManufacturer + "; " +
                                           DeviceStatus.DeviceName + "; " + Helper.GetCurrentBrowserLanguage + ")";

        }

        /// <summary>
        /// Empty by default, so a POST subclass that does not override this sends an empty body.
        /// </summary>
        protected virtual void WriteToRequestStream(Stream outputStream)
        {
        }

        protected void Write(Stream stream, string textToWrite)
        {
            // GetBytes emits no byte-order mark, so only the text itself is written.
            var data = UTF8Encoding.UTF8.GetBytes(textToWrite);
            stream.Write(data, 0, data.Length);
        }

        protected string CleanJson(string input)
        {
            return JSONCleaner.Replace(input, String.Empty);
        }

        protected void OnCallBack(IAsyncResult asyncResult)
        {
            // A response that arrives after a timeout or a cancel is dropped without being read.
            if (executionState != ExecutionFlag.None)
            {
                return;
            }

            // Claimed before EndGetResponse, so a timeout that fires while the reply is read or
            // parsed is ignored and this call decides the outcome.
            executionState = ExecutionFlag.Response;
            var request = (HttpWebRequest)asyncResult.AsyncState;

            try
            {
                Response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                using (var responseStream = Response.GetResponseStream())
                {
                    // Compared with "gzip" ignoring case; a missing header compares unequal and
                    // the stream is read as it is.
                    var isContentEncodingGzip = String.Compare(Response.Headers["Content-Encoding"], GzipContentType, StringComparison.InvariantCultureIgnoreCase) == 0;
                    var httpStream = isContentEncodingGzip ? new Ionic.Zlib.GZipStream(responseStream, Ionic.Zlib.CompressionMode.Decompress) : responseStream;
                    var memStream = new MemoryStream();
                    // The whole body is buffered in memory before it is decoded as text.
                    httpStream.CopyTo(memStream);
                    memStream.Seek(0, SeekOrigin.Begin);
                    String data;

                    using (var reader = new StreamReader(memStream))
                    {
                        data = reader.ReadToEnd();
                        reader.Close();
                        responseStream.Close();
                    }
                    memStream.Close();

                    // Depending of the request we receive a message ServiceCreateFunctionOnlyWorkWithJavascriptAPI or MSJSON
                    data = CleanJson(data);

                    // ProcessData posts success to the dispatcher, but failures here and in
                    // ProcessData raise ErrorRequest directly on the network callback thread.
                    ProcessData(data); // request is complete
                }
            }
            catch (Exception exception)
            {
                this.exception = exception;
                success = false;
                hasRun = true;
                OnRequestError(this, EventArgs.Empty);
            }
        }

        private void SendRequest(WebRequest request)
        {
            // abort if the client is null --> there was a previous error
            if (null == client)
            {
                return;
            }
            // The request itself is passed as state so that OnCallBack can end the call on it.
            client.BeginGetResponse(new AsyncCallback(OnCallBack), request);
        }

        private void PreparePostAndSendRequest(WebRequest request)
        {
            // abort if the client is null --> there was a previous error
            if (null == client)
            {
                return;
            }
            client.BeginGetRequestStream(
                asyncResult =>
                {
                    try
                    {
                        var asyncClient = (WebRequest)asyncResult.AsyncState;
                        var outputStream = asyncClient.EndGetRequestStream(asyncResult);
                        WriteToRequestStream(outputStream);

                        outputStream.Close();

                        // If Cancel ran while the body was being written, the response is never
                        // requested.
                        if (executionState != ExecutionFlag.Cancelled)
                        {
                            SendRequest(asyncClient);
                        }

                    }
                    catch (WebException e)
                    {
                        // The error body is opened and closed without being read, only to release
                        // the response.
                        WebResponse response = e.Response;
                        if (null != response)
                        {
                            var resp = response.GetResponseStream();
                            var stringReader = new StreamReader(resp);
                            stringReader.Close();
                            resp.Close();
                        }

                        // "connection closed" may occur if already cancelled
                        if (executionState == ExecutionFlag.None && e.Status != WebExceptionStatus.RequestCanceled)
                        {
                            executionState = ExecutionFlag.Response;
                            exception = e;
                            success = false;
                            hasRun = true;
                            OnRequestError(this, EventArgs.Empty);
                        }
                    }
                }, request);
        }

        private void OnTimedOut(object state)
        {
            // just to get this thing clean (Timer MSDN examples don't dispose Timers when the cb is executed)
            timeoutTimer.Dispose();

            if (executionState != ExecutionFlag.None)
            {
                return;
            }

            executionState = ExecutionFlag.TimedOut;

            if (client != null)
            {
                client.Abort();
            }

            // Cleared so that SetHeader, SendRequest and PreparePostAndSendRequest stop if they
            // have not run yet.
            client = null;

            if (timeoutHandler != null)
            {
                // Raised on the timer thread, unlike success, which is posted to the dispatcher.
                timeoutHandler(this, EventArgs.Empty);
            }
        }

        private void ProcessData(string json)
        {
            try
            {
                using (var jsonStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    // TResult must be serialisable by DataContractJsonSerializer; any failure to
                    // read it is reported as an error, with the exception kept in Error.
                    var dataProcessor = new DataContractJsonSerializer(typeof(TResult));
                    // caching results, we don't want to return it from a network thread
                    result = (TResult)dataProcessor.ReadObject(jsonStream);
                    // Success and HasRun are set before the event is posted, so both are already
                    // true when handlers run.
                    success = true;
                    hasRun = true;
                    // Post OnRequestSuccess to UI thread to avoid lock up
                    Deployment.Current.Dispatcher.BeginInvoke(() => OnRequestSuccess(this, EventArgs.Empty));
                }
            }
            catch (Exception exception)
            {
                this.exception = exception;
                success = false;
                hasRun = true;
                OnRequestError(this, EventArgs.Empty);
            }
        }

        private void OnRequestError(object sender, EventArgs args)
        {
            if (errorHandler != null)
            {
                errorHandler(sender, args);
            }
        }

        private void OnRequestSuccess(object sender, EventArgs args)
        {
            if (successHandler != null)
            {
                successHandler(sender, args);
            }
        }

       
        /// <summary>
        /// Outcome marker for one run: None means still open, and the first path that replaces it
        /// owns the result.
        /// </summary>
        private enum ExecutionFlag
        {
            None,
            Cancelled,
            TimedOut,
            Response
        }
    }
}
