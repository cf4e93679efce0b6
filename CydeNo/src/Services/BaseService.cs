/*
 * Base class for services that track communication requests in flight, keyed by a Guid handle. A
 * subclass calls QueueRequest, which stamps the handle on the request, records it with its request
 * type and raises RequestQueued. When a request reports an error or a timeout to OnRequestError or
 * OnRequestTimeOut, GetEntry takes its entry out of the dictionary and OnFailedResult raises
 * ResultReceived with arguments built by CommunicationResultArgs. Because GetEntry removes what it
 * returns, each handle yields at most one failure through these handlers, and a request that was
 * cancelled or already handled is ignored. All dictionary access goes through one static lock.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Net;
using CydeNo.Services.Requests;

#endregion

namespace CydeNo.Services
{
    public abstract class BaseService
    {
        /// <summary>
        /// Static, so the lock is shared by every instance of every subclass, and their dictionary
        /// work runs one at a time.
        /// </summary>
        private static readonly Object DictionaryLock = new Object();
        /// <summary>
        /// Requests in flight by handle; an entry leaves on CancelRequest or on its first GetEntry.
        /// </summary>
        private readonly Dictionary<Guid, CommunicationEntry> activeRequests;
        private EventHandler<CommunicationResultArgs> requestQueuedEvent;

        protected BaseService()
        {
            activeRequests = new Dictionary<Guid, CommunicationEntry>();
        }

        public event CommunicationResultHandler ResultReceived
        {
            // Subscriptions are combined into ResultHandler by plain assignment, without the
            // compare-exchange loop that RequestQueued uses.
            add { ResultHandler = (CommunicationResultHandler) Delegate.Combine(ResultHandler, value); }
            remove { ResultHandler = (CommunicationResultHandler) Delegate.Remove(ResultHandler, value); }
        }

        public event EventHandler<CommunicationResultArgs> RequestQueued
        {
            add
            {
                // Compare-exchange loop: if another thread replaced the delegate between the read
                // and the swap, CompareExchange returns that newer delegate and the combine is
                // retried on it until the swap succeeds.
                EventHandler<CommunicationResultArgs> handler = requestQueuedEvent;
                EventHandler<CommunicationResultArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    var processedHandler = (EventHandler<CommunicationResultArgs>) Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref requestQueuedEvent, processedHandler, currentHandler);
                } while (handler != currentHandler);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove.
                var handler = requestQueuedEvent;
                EventHandler<CommunicationResultArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    var processedHandler = (EventHandler<CommunicationResultArgs>) Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref requestQueuedEvent, processedHandler, currentHandler);
                } while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Only the ResultReceived accessors can change this, because the setter is private.
        /// </summary>
        protected CommunicationResultHandler ResultHandler { get; private set; }

        public virtual void CancelRequest(Guid requestHandle)
        {
            // An unknown handle returns quietly; otherwise Cancel runs on the request under the
            // lock before the entry is removed, so a later error or timeout for it finds no entry
            // and raises nothing.
            lock (DictionaryLock)
            {
                if (!activeRequests.ContainsKey(requestHandle))
                {
                    return;
                }
                activeRequests[requestHandle].Request.Cancel();
                activeRequests.Remove(requestHandle);
            }
        }

        protected void OnRequestError(object sender, EventArgs e)
        {
            // Senders that are not communication requests are ignored.
            var sendingRequest = sender as ICommunicationRequest;

            if (sendingRequest == null)
            {
                return;
            }
            Guid ticket = sendingRequest.Handle;
            // Removing the entry here is what stops a second result for the same handle.
            CommunicationEntry entry = GetEntry(ticket);
            if (entry == null)
            {
                return;
            }
            // When the request carries no Error, the failure is reported as Unknown with status
            // default(HttpStatusCode), which is 0.
            CommunicationFailReason failReason = CommunicationFailReason.Unknown;
            var statusCode = default(HttpStatusCode);
            if (sendingRequest.Error != null)
            {
                // Any exception thrown while classifying is swallowed, and the reason and status
                // keep whatever was assigned before it.
                try
                {
                    var ex = sendingRequest.Error as WebException;

                    // Order matters: NoNetworkException and NoRoamingException are checked first,
                    // then a WebException with a response is judged by its HTTP status; anything
                    // else becomes CommunicationException.
                    if (sendingRequest.Error is NoNetworkException)
                    {
                        failReason = CommunicationFailReason.CommunicationNoNetwork;
                    }
                    else if (sendingRequest.Error is NoRoamingException)
                    {
                        failReason = CommunicationFailReason.CommunicationNoRoaming;
                    }
                    else if (ex != null && ex.Response != null)
                    {
                        // 408 RequestTimeout and 504 GatewayTimeout both map to
                        // CommunicationTimeout; any other status, such as 500, maps to
                        // CommunicationException while the status code itself is still passed on.
                        statusCode = ((HttpWebResponse) ex.Response).StatusCode;
                        if (statusCode == HttpStatusCode.RequestTimeout || statusCode == HttpStatusCode.GatewayTimeout)
                        {
                            failReason = CommunicationFailReason.CommunicationTimeout;
                        }
                        else
                        {
                            failReason = CommunicationFailReason.CommunicationException;
                        }
                    }
                    else
                    {
                        failReason = CommunicationFailReason.CommunicationException;
                    }
                }
                catch (Exception)
                {
                }
            }

            OnFailedResult(ticket, sendingRequest.Query, entry.RequestType, failReason, statusCode);
        }

        protected void OnRequestTimeOut(object sender, EventArgs e)
        {
            var sendingRequest = sender as ICommunicationRequest;

            if (sendingRequest == null)
            {
                return;
            }
            Guid ticket = sendingRequest.Handle;
            CommunicationEntry entry = GetEntry(ticket);
            if (entry == null)
            {
                return;
            }
            // A timeout is always reported with CommunicationTimeout and status 408, whatever the
            // server sent.
            OnFailedResult(ticket, sendingRequest.Query, entry.RequestType, CommunicationFailReason.CommunicationTimeout,
                           HttpStatusCode.RequestTimeout);
        }

        protected virtual void OnSuccessfulResult(Guid ticket, string query, CommunicationRequestType requestType, object result,
                                                  HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            // With no subscribers the result is dropped.
            if (ResultHandler != null)
            {
                ResultHandler(this,
                              CommunicationResultArgs.GetSuccessArguments(ticket, query, requestType, result, statusCode));
            }
        }

        protected virtual void OnFailedResult(Guid ticket, string query, CommunicationRequestType requestType,
                                              CommunicationFailReason failReason, HttpStatusCode statusCode)
        {
            // Failure arguments carry Failed true and a null Result.
            if (ResultHandler != null)
            {
                ResultHandler(this,
                              CommunicationResultArgs.GetFailedArguments(ticket, query, requestType, failReason,
                                                                         statusCode));
            }
        }

        protected void QueueRequest(Guid handle, ICommunicationRequest request, CommunicationRequestType requestType,
                                    object analytics = null)
        {
            // The handle is written onto the request before the entry is stored, so the request
            // can later find its entry through Handle. Dictionary.Add throws if the handle is
            // already present. RequestQueued fires while the lock is held, and the analytics
            // object travels in the Result slot of the start arguments.
            lock (DictionaryLock)
            {
                CommunicationEntry entry;
                request.Handle = handle;
                entry = new CommunicationEntry(request, requestType);
                activeRequests.Add(handle, entry);
                FireRequestQueued(this,
                                  CommunicationResultArgs.GetStartRequestArguments(handle, request.Query, requestType,
                                                                                   analytics));
            }
        }

        /// <summary>
        /// A one-shot lookup: the entry is removed as it is returned, so a second call for the same
        /// handle gets null.
        /// </summary>
        protected CommunicationEntry GetEntry(Guid handle)
        {
            lock (DictionaryLock)
            {
                if (!activeRequests.ContainsKey(handle))
                {
                    return null;
                }
                CommunicationEntry result = activeRequests[handle];
                activeRequests.Remove(handle);
                return result;
            }
        }

        /// <summary>
        /// Also callable by subclasses to raise RequestQueued with their own arguments.
        /// </summary>
        protected void FireRequestQueued(object sender, CommunicationResultArgs args)
        {
            if (requestQueuedEvent != null)
            {
                requestQueuedEvent(sender, args);
            }
        }
    }
}
