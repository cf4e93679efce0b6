using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using EvvoLor.Backends;
using EvvoLor.Dispatch;
using System.Reflection;
using EvvoLor.DataModel;
using System.Linq;

namespace EvvoLor
{
    /// <summary>
    /// Front end that pairs the local cache with the web service backend. Each operation takes an
    /// OperationScope that selects the cache, the server or both, returns a request handle at once
    /// and reports through a callback. Under a scope that is both local and remote, the retrieve
    /// operations can call back twice, first with cached data and then with server data.
    /// </summary>
    public class ScbeClient : ScbeResponseDispatcher, INotifyPropertyChanged, IScbeClient
    {
        internal LocalStorageBackend cache;
        internal ScbeWebServiceBackend scbe;

        internal static Task asyncTask = null; 

        public ScbeRequestHandle RequestNotifications(string appChannelName, string emailAddress, string language, string phone, Action<ScbeNotificationResponse> callback)
        {
            var reqHandle = new ScbeRequestHandle();

            if (string.IsNullOrWhiteSpace(appChannelName))
            {
                DispatchResponse(new ScbeNotificationResponse { ErrorException = new InvalidOperationException("Requesting Notifications without appChannelName") }, callback);
                return reqHandle;
            }
            // The channel name is static, so the first call fixes it for the process. Later calls
            // must pass the same name or get an error.
            if (string.IsNullOrWhiteSpace(ScbeClientNotify.ChannelName))
            {
                ScbeClientNotify.ChannelName = appChannelName;
            }
            else if (!ScbeClientNotify.ChannelName.Equals(appChannelName))
            {
                DispatchResponse(new ScbeNotificationResponse { ErrorException = new InvalidOperationException("Cannot change appChannelName in subsequent calls") }, callback);
                return reqHandle;
            }

            ScbeClientNotify scbeClientNotify = new ScbeClientNotify(this, emailAddress, language, phone, callback);

            // A new push channel is acquired only when no channel URI or channel object is held.
            // Otherwise the existing URI is reused for the subscription.
            if (string.IsNullOrWhiteSpace(ScbeClientNotify.ChannelUri) || ScbeClientNotify.PushChannel == null)
            {
                try
                {
                    scbeClientNotify.AcquirePushNotificationChannelAsync();
                }
                catch (Exception ex)
                {
                    DispatchResponse(new ScbeNotificationResponse { ErrorException = new InvalidOperationException("Error aquiring channel: " + ex.Message) }, callback);
                }
            }
            else
            {
                scbeClientNotify.ProcessNotificationSubscriber(ScbeClientNotify.ChannelUri);
            }

            return reqHandle;
        }

        private int _timeout = 30;
        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                if (_timeout != value)
                {
                    // scbe.Timeout setter has validation logic.  Don't set TimeOut unless
                    // it has a different value from previous value
                    _timeout = value;
                    if (scbe != null)
                        scbe.Timeout = value;
                }
            }
        }

        private int _pendingRequests;
        public int PendingRequests
        {
            get
            {
                return _pendingRequests;
            }
            internal set
            {
                if (_pendingRequests != value)
                {
                    _pendingRequests = value;
                    NotifyPropertyChanged("PendingRequests");
                }
            }
        }

        public string UserId
        {
            get
            {
                return scbe.UserId;
            }
            set
            {
                if (scbe != null && scbe.UserId != value)
                {
                    scbe.UserId = value;
                }
                // LocalStorageBackend.UserId is static, so this sets the cache user for every
                // client in the process. It is set even when scbe is null or unchanged. The
                // access-key paths below swap it to another user's id around their cache writes
                // and then restore it.
                LocalStorageBackend.UserId = value;
            }
        }

        public string BearerToken
        {
            get
            {
                return scbe.BearerToken;
            }
            set
            {
                if (scbe != null && scbe.BearerToken != value)
                {
                    scbe.BearerToken = value;
                }
            }
        }

        public string UserCountry
        {
            get
            {
                return scbe.UserCountry;
            }
            set
            {
                if (scbe != null && scbe.UserCountry != value)
                {
                    scbe.UserCountry = value;
                }
            }
        }

        public Collection<Uri> TileUriWhitelist
        {
            get;
            set;
        }

        #region Client initialization and settings

        //
        // RESTful Interface
        //
        SemaphoreSlim syncSemaphore = new SemaphoreSlim(1);

        public ScbeClient(ScbeEnvironment environment = ScbeEnvironment.ExternalTestingEnvironment)
        {
            cache = LocalStorageBackend.CreateLocalStorageBackend();

            // Inside the initializer, the right-hand Timeout is this client's property, so the
            // backend starts with _timeout (30 unless already changed).
            scbe = new ScbeWebServiceBackend(environment)
                   {
                       Timeout = Timeout
                   };
        }

        //
        // The following constructor will be used by the client Unit Tests.
        //
        internal ScbeClient(LocalStorageDatabaseType dbType, ScbeEnvironment environment = ScbeEnvironment.ExternalTestingEnvironment)
        {
            cache = LocalStorageBackend.CreateLocalStorageBackend(dbType);

            scbe = new ScbeWebServiceBackend(environment)
            {
                Timeout = Timeout
            };
        }
        #endregion

        #region Create and update operations

        /// <summary>
        /// Registers a batch of one non-child type. With a local scope, every object is flagged
        /// locallyModified until the server confirms it.
        /// </summary>
        public ScbeRequestHandle Register<T>(List<T> localObjects, Action<ScbeMultiCreateResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            ScbeMultiCreateResponse<T> response;
            var scbeReqHandle = new ScbeRequestHandle();

            if ((localObjects == null) || (localObjects.Count == 0))
            {
                response = new ScbeMultiCreateResponse<T>();
                if (localObjects == null)
                    response.ErrorException = new ArgumentNullException();
                else if (localObjects.Count == 0)
                    response.ErrorException = new ArgumentException();
                DispatchResponse<T>(response, callback);
                return scbeReqHandle;
            }
            
            if (typeof(T).IsAChild())
            {
                // Not supporting registering child types using Register. 
                // This case should never hit as class T should either be type Collection or favoritePlace
                DispatchResponse<T>(new ScbeMultiCreateResponse<T> { ErrorException = new InvalidOperationException("Register List not allowed for child datamodel") }, callback);
                return scbeReqHandle;
            }

            // Three paths depending on scope. Local only registers in the cache and returns. Local
            // and remote registers locally first, stops on a local failure, then continues to the
            // server. Remote only goes straight to the server.
            if (!scope.IsRemoteOperation())
            {
                // we're going to return to caller before calling the web service, so indicate
                // to the caller that local changes are available for synchronization.
                var properties = typeof(T).GetMemberLimitOrderProperty();

                foreach (T obj in localObjects)
                {
                    obj.locallyModified = true;

                    if (properties != null)
                    {
                        properties.SetValue(obj, ScbeWebServiceBackend.Timestamp(), null);
                    }
                }

                cache.Register<T>(scbeReqHandle, localObjects, callback);
                return scbeReqHandle;
            }
            else if (scope.IsLocalOperation())
            {
                // The scope is local first, which means the objects are registered in the local cache 
                // first (to make create/Register feel snappy) before registering them 
                // on the remote SCBE server. All objects in the list must be of the same type T
                // (calling Register with e.g. favoritePlace and AccessKey objects in the same List<T> is not supported).

                foreach (T obj in localObjects)
                {
                    // Flagged before the local write, so the cached rows stay marked as unsynced
                    // if the server call below fails. DeviceToCloud picks them up on the next
                    // sync.
                    obj.locallyModified = true;
                }

                ScbeMultiCreateResponse<T> registerResponse = null;
                cache.Register<T>(scbeReqHandle, localObjects, localResponse => registerResponse = localResponse);
                if (registerResponse.Status != ScbeResponseStatus.Completed)
                {
                    DispatchResponse<T>(registerResponse, callback);
                    return scbeReqHandle;
                }         
            }

            if (scope.IsRemoteOperation()) 
            {
                // Incremented before the request and decremented first thing in the response
                // handler, so the count covers exactly the time a server call is outstanding.
                PendingRequests += 1;

                scbe.Register<T>(scbeReqHandle, localObjects,
                                response =>
                                {
                                PendingRequests -= 1;

                                if (response.Status != ScbeResponseStatus.Completed)
                                {
                                    DispatchResponse<T>(response, callback, string.Format("Failed to register {0} object: {1}", typeof(T), response.HttpStatusDescription));
                                    return;
                                }

                                var remoteObjList = response.Data;

                                // The scope could be any one of these:
                                // ALL (Local And Remote)
                                // Remote (Remote Only)
                                //
                                // Each remote object is matched with its local object by clientId and
                                // the local object is synced from the remote object.

                                List<T> responseList = new List<T>();
                                foreach (var remoteObject in remoteObjList)
                                {
                                    // First() throws if the server returns an object whose
                                    // clientId is not in localObjects. Every returned object must
                                    // therefore carry the clientId it was sent with.
                                    T localObject = localObjects.Where(o => o.clientId == remoteObject.clientId).First();
                                    remoteObject.instanceId = null;

                                    if (scope.IsLocalOperation())
                                    {
                                        SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                        // The copy leaves locallyModified as it was (true, from
                                        // above), so it is cleared explicitly before the row is
                                        // rewritten.
                                        localObject.locallyModified = false;
                                        cache.Update(scbeReqHandle, localObject,
                                            updateResponse =>
                                            {
                                                if (updateResponse.Status != ScbeResponseStatus.Completed)
                                                    DispatchResponse<T>(response, callback, string.Format("Failed to register {0} object: {1}", typeof(T), response.HttpStatusDescription));
                                                
                                            });
                                    }
                                    else
                                        SyncLocalObjectFromRemoteObject(localObject, remoteObject);

                                    responseList.Add(localObject);

                                }

                                // The caller receives the submitted local objects, now carrying
                                // server data, in server response order. A submitted object
                                // missing from the response is left out.
                                response.Data = responseList;
                                DispatchResponse<T>(response, callback);
                             
                            });

            }

            return scbeReqHandle;
        }

        public ScbeRequestHandle Register<T>(T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if (localObject == null)
            {
                DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentNullException() }, callback);
                return scbeReqHandle;
            }
            // Child types can only be registered here, one at a time, because the list overload
            // rejects them. A child without both a parent id and a parent type is refused before
            // anything is written.
            if (typeof(T).IsAChild())
            {
                var childObject = localObject as IScbeChildObject;
                if (childObject == null || childObject.parent == null || String.IsNullOrEmpty(childObject.parent.id) || String.IsNullOrEmpty(childObject.parent.type))
                {
                    DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new InvalidOperationException("Attemping to register child datamodel without parent id or type") }, callback);
                    return scbeReqHandle;
                }
            }

            ScbeResponse<T> registerResponse = null;
            if (!scope.IsRemoteOperation())
            {
                // we're going to return to caller before calling the web service, so indicate
                // to the caller that local changes are available for synchronization.
                localObject.locallyModified = true;

                // Associate timestamp with object.
                var properties = typeof(T).GetMemberLimitOrderProperty();
                if (properties != null)
                {
                    properties.SetValue(localObject, ScbeWebServiceBackend.Timestamp(), null);
                }

                cache.Register<T>(scbeReqHandle, localObject, callback);
                return scbeReqHandle;
            }
            else if (scope.IsLocalOperation())
            {
                localObject.locallyModified = true;

                cache.Register<T>(scbeReqHandle, localObject, localResponse => registerResponse = localResponse);
                if (registerResponse.Status != ScbeResponseStatus.Completed)
                {
                    DispatchResponse<T>(registerResponse, callback);
                    return scbeReqHandle;
                }
            }

            if (scope.IsRemoteOperation())
            {
                PendingRequests += 1;
                scbe.Register<T>(scbeReqHandle, localObject,
                                response =>
                                {
                                    PendingRequests -= 1;

                                    if (response.Status != ScbeResponseStatus.Completed)
                                    {
                                        // In the combined scope the object stays saved and flagged locally for the
                                        // next sync, so the caller gets the local result.
                                        if (scope.IsLocalOperation())
                                        {
                                            DispatchResponse<T>(registerResponse, callback);
                                            return;
                                        }
                                        DispatchResponse<T>(response, callback, string.Format("Failed to register {0} object: {1}",
                                                                                              typeof(T).ScbeTypeName(), response.HttpStatusDescription));
                                        return;
                                    }

                                    var remoteObject = response.Data;

                                    if (scope.IsLocalOperation())
                                    {
                                        SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                        localObject.locallyModified = false;
                                        // In the combined scope, the caller receives the cache
                                        // update's result rather than the server response. A local
                                        // write failure is therefore reported even after a
                                        // successful server call.
                                        cache.Update(scbeReqHandle, localObject, callback);
                                    }
                                    else
                                    {

                                        SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                        response.Data = localObject;
                                        DispatchResponse<T>(response, callback);
                                    }
                                });
            }   

            return scbeReqHandle;
        }

        public ScbeRequestHandle RetrieveAll<T>(Action<ScbeListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            if (!typeof(T).SupportsSync())
            {
                var reqHandle = new ScbeRequestHandle();
                var response = new ScbeListResponse<T>();
                response.ErrorException = new InvalidOperationException("Data  model: " + typeof(T).ScbeTypeName() + 
                                                                        " is not Synchronizeable & cannot be used with RetrieveAll ");
                DispatchResponse<T>(response, callback);
                // The error is dispatched a second time for AutomaticScope. This matches the
                // cached-then-server pair of callbacks that RetrieveAllHelper delivers when a
                // scope is both local and remote, so callers counting replies see the same number
                // on failure.
                if (scope == OperationScope.AutomaticScope)
                {
                    DispatchResponse<T>(response, callback);
                }

                return reqHandle;

            }

            // Mask off soft deleted objects by default, unless the Data models says otherwise
            var filter = GetDefaultFilterForType( typeof( T ) );

            return RetrieveAllHelper<T>(callback, scope, filter);
        }


        //
        // This helper function will be used by various public methods that call RetrieveById
        // to raise the filter appropriately eg. EnumerateChildren method sets ChildOfParent
        private ScbeRequestHandle RetrieveAllHelper<T>(Action<ScbeListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope, FilterOptions filter = FilterOptions.None) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();
            // With a scope that is both local and remote, the callback runs twice: first here with
            // the cached objects, then again after the server reply with the reconciled ones.
            if (scope.IsLocalOperation())
            {
                // If scope is local we will return immediately to the called with the objects available locally
                cache.RetrieveAll(scbeReqHandle, callback, filter);
            }

            // For 'AutomaticSCope' (which is roughly based on NetworkStatus)
            // RetrieveAll will call the web service and retrieve the changed record from remote, then 
            // call Update to update the record in Local DB so that it does not need to return the objects again
            if (scope.IsRemoteOperation())
            {
                PendingRequests += 1;

                // Either if the scope is local and remote OR only remote, we will request web service to retrive the records
                // In the latter case, we will be returning the objects as they are retrieved from remote.
                // In the former case, the retrieved records are saved in the local cache and the local
                // objects are returned to the caller.
                scbe.RetrieveAll<T>( scbeReqHandle,
                                ( response ) => {
                                                    PendingRequests -= 1;

                                                    if( response.Status != ScbeResponseStatus.Completed )
                                                    {
                                                        DispatchResponse<T>(response, callback, string.Format("Failed to retrieve {0}: {1}, ", typeof(T).Name, response.HttpStatusDescription));
                                                        return;
                                                    }

                                                    if (scope.IsLocalOperation())
                                                    {
                                                        List<T> localObjects = new List<T>();
                                                        // Each remote object is matched to a cache row first
                                                        // by server id, then by clientId. Only objects with
                                                        // no match at all are registered as new.
                                                        foreach (var remoteObject in response.Data)
                                                        {
                                                            // Calling RetrieveById first; then, Register or Update will be called later after checking the retrieved object
                                                            //
                                                            // May need to optimize this step in one of the several ways as follows
                                                            //  - Write a LocalStorageBackend.RetrieveLocalokObject by something to avoid/minimize Dispatch related performance hit
                                                            //  - combine calls to Retrieve and Update into one SQL command
                                                            //
                                                            cache.RetrieveById<T>(scbeReqHandle, remoteObject.id,
                                                                cacheResponse =>
                                                                {
                                                                    var localObject = cacheResponse.Data;
                                                                    if (localObject == null)
                                                                    {
                                                                        // local object does not exist by SCBE id, so look it up by its clientId.
                                                                        var registerResponse = cache.LocalScbeObject<T>( remoteObject.clientId );
                                                                        if( registerResponse == null )
                                                                        {
                                                                            // This case implies that the client has been reset after last sync up and the remote
                                                                            // object was created after the last sync up at client.
                                                                            cache.Register( scbeReqHandle, remoteObject, newResponse =>
                                                                            {
                                                                                if (newResponse.Status == ScbeResponseStatus.Completed)
                                                                                    localObjects.Add(newResponse.Data);
                                                                            } );
                                                                            return;
                                                                        }
                                                                        else
                                                                        {
                                                                            // We found an object with the same clientId, so update the remote SCBE data
                                                                            // in our new object from existing data and save it back to the Cache.
                                                                            SyncLocalObjectFromRemoteObject( registerResponse, remoteObject );
                                                                            cache.Update(scbeReqHandle, registerResponse, null);
                                                                            localObjects.Add(registerResponse);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // local object does exists, update it with new remote data
                                                                        SyncLocalObjectFromRemoteObject(localObject, remoteObject);

                                                                        // Consider the remote scbeObject as sync'd when the RetrieveAll indicates
                                                                        // that remote object is newer than local object.  If it is false, the local
                                                                        // object will be marked as non-syncd by Update.
                                                                        localObject.locallyModified = false;                                                                        
                                                                        cache.Update(scbeReqHandle, localObject, null);
                                                                        localObjects.Add(localObject);
                                                                    }
                                                                });
                                                        }
                                                        // Assigned after the loop, so the list holds exactly
                                                        // the objects whose cache callbacks have run by
                                                        // then. A cache registration that fails is left out.
                                                        response.Data = localObjects;
                                                    }

                                                    DispatchResponse<T>(response, callback);
                                                }, filter);
            }   // End if RemoteOperation

            return scbeReqHandle;
        }

        public ScbeRequestHandle RetrieveById<T>(String id, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            // Possible scenario: ForAllowsCreate is false, user just signed up, and
            // does a Retrieve when no objects have been registered.  Return with invalid
            // argument exception.

            if (String.IsNullOrEmpty(id))
            {
                var response = new ScbeResponse<T>();
                if (id == null)
                    response.ErrorException = new ArgumentNullException();
                else if (id == "")
                    response.ErrorException = new ArgumentException();
                DispatchResponse(response, callback);
                return scbeReqHandle;
            }

            //
            // Local Scope
            //

            if (scope.IsLocalOperation())
            {
                cache.RetrieveById<T>(scbeReqHandle, id, callback);
            }

            //
            // Remote Scope
            //

            if (scope.IsRemoteOperation())
            {
                PendingRequests += 1;

                scbe.RetrieveById<T>(scbeReqHandle, id,
                                     response =>
                                     {
                                         PendingRequests -= 1;

                                         if (response.Status != ScbeResponseStatus.Completed)
                                         {
                                             DispatchResponse<T>(response, callback, string.Format("Failed to retrieve {0} by id: {1}, ",
                                                                                                   typeof(T).Name, response.HttpStatusDescription));
                                             return;
                                         }

                                         //
                                         // We don't want to update the local database until the 
                                         // data was fetched from server.
                                         //

                                         if (scope.IsLocalOperation())
                                         {
                                             var remoteObject = response.Data;
                                             cache.RetrieveById<T>(scbeReqHandle, remoteObject.id, cacheResponse =>
                                             {
                                                 var localObject = cacheResponse.Data;

                                                 if (localObject == null)
                                                 {
                                                     cache.Register(scbeReqHandle, remoteObject, callback);
                                                 }
                                                 else
                                                 {
                                                     SyncLocalObjectFromRemoteObject(localObject, remoteObject);

                                                     // Consider the remote scbeObject as sync'd.  If it is false, the local
                                                     // object will be marked as non-syncd by Update.
                                                     localObject.locallyModified = false;
                                                     cache.Update(scbeReqHandle, localObject, callback);
                                                 }
                                             });
                                         }
                                         else
                                         {
                                             DispatchResponse<T>(response, callback);
                                         }
                                     } );
            }

            return scbeReqHandle;
        }
        #endregion

        #region Update operations
        public ScbeRequestHandle Update<T>(T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if (localObject == null)
            {
                DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentNullException() }, callback);
                return scbeReqHandle;
            }

            // In the combined scope, the cache is written first with no callback, and the caller
            // hears only from the server path below.
            if (scope.IsLocalOperation())
            {
                // We're going to return synchronously, so mark this as not syncd before calling callback.
                localObject.locallyModified = true;

                if (scope == OperationScope.LocalScope)
                {
                    // Update timestamp associated with local object.   No point updating it for localFirst (ie,AutomaticScope), 
                    // since the object is returned to the client without the update to the timestamp.
                    var properties = typeof(T).GetMemberLimitOrderProperty();
                    if (properties != null)
                    {
                        properties.SetValue(localObject, ScbeWebServiceBackend.Timestamp(), null);
                    }

                    // Local Scope: update the object in the local cache only and return
                    cache.Update(scbeReqHandle, localObject, callback);

                    return scbeReqHandle;
                }
                else
                {
                    cache.Update(scbeReqHandle, localObject, null);
                }
            }

            if (scope.IsRemoteOperation())
            {
                //Update in Remote
                if (localObject.id == null)
                {
                    var response = new ScbeResponse<T>();

                    // An object that is not yet on the server but is saved locally succeeds in the
                    // combined scope. Its flag was set above, so the next sync registers it.
                    // Remote only, or with no cache row (localId 0 or less), this is an error.
                    if (scope.IsLocalOperation() && (localObject.localId > 0))
                    {
                        response.Status = ScbeResponseStatus.Completed;
                        response.Data = localObject;
                    }
                    else
                        response.ErrorException = new ArgumentException("Trying to update an object which is not registered");

                    DispatchResponse<T>(response, callback);
                    return scbeReqHandle;
                }
                PendingRequests += 1;

                scbe.Update<T>(scbeReqHandle, localObject, 
                                response =>
                                {
                                    PendingRequests -= 1;

                                    T remoteObject = response.Data;
                                    if ((response.Status == ScbeResponseStatus.Completed) && (remoteObject != null))
                                    {
                                        // localId > 0 means a cache row exists. Without one there
                                        // is nothing to write back, and the merged object goes
                                        // straight to the caller.
                                        if (scope.IsLocalOperation() && (localObject.localId > 0))
                                        {
                                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                            localObject.locallyModified = false;
                                            cache.Update(scbeReqHandle, localObject, callback);                                            
                                        }
                                        else
                                        {
                                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                            response.Data = localObject;
                                            DispatchResponse<T>(response, callback);
                                        }
                                        
                                    }
                                    else
                                    {
                                        DispatchResponse<T>(response, callback, string.Format("Failed to update {0}: {1}, ",
                                                                               typeof(T).Name, response.HttpStatusDescription));
                                    }   // End: Web  Update failed
                                });
            }

            return scbeReqHandle;
        }
        #endregion


        #region Delete operations


        private ScbeRequestHandle SoftDelete<T>(T localObject, Action<ScbeResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            // This throws rather than dispatching; Delete already dispatches an error for null
            // before reaching here.
            if (localObject == null)
                throw new ArgumentNullException();

            if (!typeof(T).SupportsSoftDelete())
            {
                DispatchResponse(new ScbeResponse { ErrorException = new ArgumentException("The object does not support soft deletes") }, callback);
                return scbeReqHandle;
            }

            localObject.deleted = true;
            // A soft delete is an update with deleted set, so it syncs like any other change and
            // the row stays in the cache. The default filter keeps it out of RetrieveAll and
            // Count.
            this.Update<T>(localObject, updateResponse =>
            {
                ScbeResponse response = new ScbeResponse(updateResponse);
                DispatchResponse(response, callback);
            }, scope );

            return scbeReqHandle;
        }

        internal ScbeRequestHandle HardDelete<T>(T localObject, Action<ScbeResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if (localObject == null)
                throw new ArgumentNullException();

            var response = new ScbeResponse();

            // Only objects that have a cache row (localId > 0) are deleted locally.
            if (scope.IsLocalOperation() && (localObject.localId > 0)) 
            {
                cache.Delete(scbeReqHandle, localObject, cacheResponse => response = cacheResponse);
                if (response.Status != ScbeResponseStatus.Completed)
                {
                    DispatchResponse(response, callback);
                    return scbeReqHandle;
                }
            }

            // No server id means the object never reached the server, so there is nothing to
            // delete remotely and the call completes after the local step.
            if ((localObject.id == null) || !scope.IsRemoteOperation())
            {
                response.Status = ScbeResponseStatus.Completed;
                DispatchResponse(response, callback);
                return scbeReqHandle;
            }

            PendingRequests += 1;

            scbe.Delete(scbeReqHandle, localObject,
                        deleteResponse =>
                        {
                            PendingRequests -= 1;

                            if (deleteResponse.Status != ScbeResponseStatus.Completed)
                            {
                                DispatchResponse(deleteResponse, callback, string.Format("Failed to delete {0}: {1}, ",
                                                                                      typeof(T).Name, deleteResponse.HttpStatusDescription));
                                return;
                            }

                            DispatchResponse(deleteResponse, callback);
                        } );
            return scbeReqHandle;
        }

 

        public ScbeRequestHandle Delete<T>(T localObject, Action<ScbeResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            //
            // Check if object exists
            //

            if (localObject == null)
            {
                DispatchResponse( new ScbeResponse { ErrorException = new ArgumentNullException() }, callback );
                return new ScbeRequestHandle();
            }

            //
            // Delete based on type of object
            //
            // Collection and AccessKey supports SoftDelete
            // Datapoint & Profile supports HardDelete
            //
            if (typeof(T).SupportsSoftDelete() && (localObject.id != null) )
            {
                return SoftDelete(localObject, callback, scope);
            }

            return HardDelete<T>(localObject, callback, scope);
        }

        public ScbeRequestHandle DeleteUserData<T>(Action<ScbeResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            // Does Local need to be reset before returning control to user?
            if (scope.IsLocalOperation())
            {
                // Update last sync time before, since set last sync to 0 is not affected by
                // clearing local cache
                cache.UpdateLastSyncTime<T>(UserId, 0);

                // Even if this is a localFirst operation, we need to delete what's in the cache,
                // then kick the web service delete off, so that, when the local UI returns, there 
                // are no local representations, whatsoever.
                if (scope == OperationScope.LocalScope)
                {
                    cache.DeleteUserData<T>(scbeReqHandle, callback);
                    return scbeReqHandle;
                }
                else
                    cache.DeleteUserData<T>(scbeReqHandle, null);
            }

            if (scope.IsRemoteOperation())
            {
                PendingRequests += 1;
                scbe.DeleteUserData<T>(scbeReqHandle,
                                 response =>
                                 {
                                     PendingRequests -= 1;

                                     if (response.Status != ScbeResponseStatus.Completed)
                                     {
                                         DispatchResponse(response, callback,
                                                          string.Format("Failed to delete all {0} objects: {1}",
                                                                        typeof(T).ScbeTypeName(), response.HttpStatusDescription));
                                         return;
                                     }

                                     DispatchResponse(response, callback);
                                 } );
            }

            return scbeReqHandle;
        }
        #endregion

        #region Collections operation

        public ScbeRequestHandle AddToCollection<T>(Collection collection, T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if ((collection == null) || (localObject == null))
            {
                DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentNullException() }, callback);
                return scbeReqHandle;
            }

            if (!typeof(T).SupportsCollections())
            {
                DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new NotSupportedException("Object can not be added to Collection") }, callback);
                return scbeReqHandle;
            }

            if (scope.IsLocalOperation())
            {
                // LocalScope returns the cache result. The combined scope stops only if the local
                // change fails, and otherwise reports through the server path.
                if (scope == OperationScope.LocalScope)
                {
                    cache.AddToCollection<T>(scbeReqHandle, collection, localObject, callback);
                    return scbeReqHandle;
                }
                else
                {
                    ScbeResponse<T> addToColResponse = null;
                    cache.AddToCollection<T>(scbeReqHandle, collection, localObject, localResponse => addToColResponse = localResponse);
                    if (addToColResponse.Status != ScbeResponseStatus.Completed)
                    {
                        DispatchResponse<T>(addToColResponse, callback);
                        return scbeReqHandle;
                    }
                }
            }

            if (scope.IsRemoteOperation())
            {
                if (localObject.id == null)
                {
                    var response = new ScbeResponse<T>();

                    // Same rule as Update: without a server id, success is reported only when a
                    // local scope has already saved the change to a cache row.
                    if (scope.IsLocalOperation() && (localObject.localId > 0))
                    {
                        response.Status = ScbeResponseStatus.Completed;
                        response.Data = localObject;
                    }
                    else
                        response.ErrorException = new ArgumentException("Trying to add an object to collection that was not registered");

                    DispatchResponse<T>(response, callback);
                    return scbeReqHandle;
                }
                PendingRequests += 1;

                scbe.AddToCollection<T>(scbeReqHandle, collection, localObject, 
                                response =>
                                {
                                    PendingRequests -= 1;

                                    T remoteObject = response.Data;
                                    if ((response.Status == ScbeResponseStatus.Completed) && (remoteObject != null))
                                    {
                                        if (scope.IsLocalOperation() && (localObject.localId > 0))
                                        {
                                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                            cache.UpdateLocalCollectionAddedId<T>(localObject, collection.formatId());
                                            cache.Update(scbeReqHandle, localObject, callback);
                                        }
                                        else
                                        {
                                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                            response.Data = localObject;
                                            DispatchResponse<T>(response, callback);                                            
                                        }
                                    }
                                    else
                                    {
                                        DispatchResponse<T>(response, callback, string.Format("Failed to add {0} object to collection: {1}, ", typeof(T).Name, response.HttpStatusDescription));
                                    }
                                });
            }

            return scbeReqHandle;
        }

        public ScbeRequestHandle RemoveFromCollection<T>(Collection collection, T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if ((collection == null) || (localObject == null))
            {
                DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new ArgumentNullException() }, callback);
                return scbeReqHandle;
            }

            if (!typeof(T).SupportsCollections())
            {
                DispatchResponse<T>(new ScbeResponse<T> { ErrorException = new NotSupportedException("Object can not be deleted from Collection") }, callback);
                return scbeReqHandle;
            }

            if (scope.IsLocalOperation())
            {
                if (scope == OperationScope.LocalScope)
                {
                    cache.RemoveFromCollection<T>(scbeReqHandle, collection, localObject, callback);
                    return scbeReqHandle;
                }
                else
                {
                    ScbeResponse<T> remFromColResponse = null;
                    cache.RemoveFromCollection<T>(scbeReqHandle, collection, localObject, localResponse => remFromColResponse = localResponse);
                    if (remFromColResponse.Status != ScbeResponseStatus.Completed)
                    {
                        DispatchResponse<T>(remFromColResponse, callback);
                        return scbeReqHandle;
                    }
                }
            }

            if (scope.IsRemoteOperation())
            {
                if (localObject.id == null)
                {
                    var response = new ScbeResponse<T>();

                    // Same rule as in AddToCollection.
                    if (scope.IsLocalOperation() && (localObject.localId > 0))
                    {
                        response.Status = ScbeResponseStatus.Completed;
                        response.Data = localObject;
                    }
                    else
                        response.ErrorException = new ArgumentException("Trying to remove an object from collection that was not registered");

                    DispatchResponse<T>(response, callback);
                    return scbeReqHandle;
                }
                PendingRequests += 1;

                scbe.RemoveFromCollection<T>(scbeReqHandle, collection, localObject,
                                response =>
                                {
                                    PendingRequests -= 1;

                                    T remoteObject = response.Data;
                                    if ((response.Status == ScbeResponseStatus.Completed) && (remoteObject != null))
                                    {
                                        if (scope.IsLocalOperation() && (localObject.localId > 0))
                                        {
                                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                            cache.UpdateLocalCollectionRemovedId<T>(localObject, collection.formatId());
                                            cache.Update(scbeReqHandle, localObject, callback);
                                        }
                                        else
                                        {
                                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                            response.Data = localObject;
                                            DispatchResponse<T>(response, callback);
                                        }
                                    }
                                    else
                                    {
                                        DispatchResponse<T>(response, callback, string.Format("Failed to remove {0} object from collection: {1}, ",
                                                                                              typeof(T).Name, response.HttpStatusDescription));
                                    }
                                });
            }
            return scbeReqHandle;
        }

        #endregion

        #region Alternate sync & cache methods

        public T LocalScbeObject<T>(int localId) where T : ScbeObject, new()
        {
            return cache.LocalScbeObject<T>(localId);
        }

        /// <summary>
        /// Retrieves list of member objects of a locally cached Collection.
        /// </summary>
        /// <typeparam name="T">Data model of collection members.</typeparam>
        /// <param name="collection">locally cached collection.</param>
        /// <returns>
        /// List of data models representing the members of a local collection.
        /// </returns>
        public List<T> RetrieveCollectionMembers<T>(Collection collection) where T : ScbeObject, new()
        {
            return cache.RetrieveCollectionMembers<T>(collection);
        }

        /// <summary>
        /// Retrieves list of Collections of which an object is a member of.
        /// </summary>
        /// <typeparam name="T">Data Model of the local object.</typeparam>
        /// <param name="localObject">Local object to look for in collections.</param>
        /// <returns>
        /// List Collection objects that which an object belongs to.
        /// </returns>
        public List<Collection> RetrieveCollections<T>(T localObject) where T : ScbeObject, new()
        {
            return cache.RetrieveCollections<T>(localObject);
        }



        /// <summary>
        /// Get the number of local objects in the database.
        /// </summary>
        /// <typeparam name="T">Data model type of the objects to be counted.</typeparam>
        /// <returns>
        /// Number of objects in the local database of the data model type requested.
        /// </returns>
        public int Count<T>() where T : ScbeObject, new()
        {
            // Uses the same default filter as RetrieveAll, so the count matches what RetrieveAll
            // returns from the cache.
            FilterOptions filter = GetDefaultFilterForType(typeof(T));
            return cache.Count<T>(filter);
        }
        #endregion

        #region Synchronization mechanism
        public long RetrieveLastSyncTime<T>() where T : ScbeObject, new()
        {
            return cache.RetrieveLastSyncTime<T>(UserId);
        }

        /// <summary>
        /// Sets the last sync time (greatest given timestamp recieved from server) to a local record.  Use this
        /// function after calling a device override method (from Factory) used to associate a custom timestamp with
        /// the uploaded element.
        /// </summary>
        /// <typeparam name="T">The scbeobject</typeparam>
        /// <param name="lastSyncTime">Last sync time locally used to store the last sync time for the local element.</param>
        public void UpdateLastSyncTimeLocal<T>(long lastSyncTime) where T : ScbeObject, new()
        {
            cache.UpdateLastSyncTime<T>(UserId, lastSyncTime);
        }

        internal void SyncServerCollectionInfoToDevice<T>() where T : ScbeObject, new()
        {
            cache.SyncServerCollectionInfoToDevice<T>();
        }

        internal int CountLocallyModified<T>() where T : ScbeObject, new()
        {
            return cache.CountLocallyModified<T>();            
        }

        internal ScbeRequestHandle CountRemoteObjects<T>(CountAllOrSinceLastSync allOrSince, Action<ScbeListResponse<T>> callback) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            // Fetch the last sync time for counting all remote objects
            long lastSyncTime = 0;

            // A UserId is required because sync times are stored per user.
            if (String.IsNullOrEmpty(this.UserId))
            {
                DispatchResponse(new ScbeListResponse<T> { ErrorException = new InvalidOperationException("UserId not specified before synchronizing") }, callback);
                return scbeReqHandle;
            }

            if (allOrSince == CountAllOrSinceLastSync.SinceLastSync)
            {
                lastSyncTime = cache.RetrieveLastSyncTime<T>(this.UserId);
            }

            // A negative value is treated as a failed read. Zero, which is always used when
            // counting all objects, is passed on as the start time.
            if (lastSyncTime < 0)
            {
                DispatchResponse(new ScbeListResponse<T> { ErrorException = new Exception("Unable to retrieve lastSyncTime") }, callback);
                return scbeReqHandle;
            }
            var filter = GetDefaultFilterForType(typeof(T));

            // Save client preference for RequestPageSize
            int saveReqPageSize = scbe.RequestPageSize;
            // RequestPageSize is a setting on the shared backend, so any request started before
            // the callback restores it also runs with a page size of 1. The restore happens on
            // failure as well as on success.
            scbe.RequestPageSize = 1; // since we just want the count, ask for 1, but that will cause paging engine

            // Retrieve objects from the SCBE server since lastSyncTime.
            this.PendingRequests += 1;
            scbe.RetrieveAllSince<T>(scbeReqHandle,
                retrieveResponse =>
                {
                    this.PendingRequests -= 1;
                    scbe.RequestPageSize = saveReqPageSize; // restore user's page size after count is returned
                    if (retrieveResponse.Status != ScbeResponseStatus.Completed)
                    {
                        DispatchResponse<T>(retrieveResponse, callback, 
                            string.Format("Failed to retrieve {0}: {1}, ", typeof(T).Name, retrieveResponse.HttpStatusDescription));
                        return;
                    }
                    DispatchResponse<T>(retrieveResponse, callback);
                },
                filter,
                lastSyncTime);
            return scbeReqHandle;
        }
        /// <summary>
        /// Returns the default FilterOptions for a type based on parameters on SupportsCollections/SuportsSoftDelete/etc... so that
        /// FilterOptions does not need to be passed in for all operations.
        /// </summary>
        private FilterOptions GetDefaultFilterForType(Type T) 
        {
            // default is FilterOptions.None
            FilterOptions filter = FilterOptions.None;

            // if T supports soft delete, apply soft-delete filter
            if (T.SupportsSoftDelete())
            {
                filter |= FilterOptions.Deleted;
            }
            return filter;
        }


        /// <summary>
        /// The method is used by any internal call that might need to synchronize local and remote objects.  This includes RetrieveAll, RetrieveById and Synchronize
        /// </summary>
        /// <param name="localObject">the local database object</param>
        /// <param name="remoteObject">the remote database object.</param>
        internal void SyncLocalObjectFromRemoteObject(ScbeObject localObject, ScbeObject remoteObject)
        {
            // This throws instead of dispatching an error, so callers must pass two non-null
            // objects.
            if (localObject == null || remoteObject == null) throw new ArgumentNullException();
            var type = localObject.GetType();
            // Reflection over the local object's runtime type copies every public property that
            // has a setter from the remote object. So remoteObject must have those same properties
            // (same type or a subtype), or GetValue throws. Read-only properties and fields are
            // not copied.
            var properties = type.GetProperties().Where(p => p.CanWrite).ToList();
            foreach (PropertyInfo property in properties)
            {
                if (!PropertySyncBlacklist.Contains(property.Name))
                {
                    property.SetValue(localObject, property.GetValue(remoteObject, null), null);
                }
            }
        }

        /// <summary>
        /// These are local-only bookkeeping: the cache row id, the pending-change flag and the
        /// pending collection membership ids. Copying them from a server object would overwrite the
        /// local row id and lose queued changes. Callers that want the flag cleared must set
        /// locallyModified themselves, as the Register and Update paths do. Names are matched
        /// exactly, case included.
        /// </summary>
        readonly static IList<string> PropertySyncBlacklist = new ReadOnlyCollection<string>(new List<string>
        {
            "localId",
            "locallyModified",
            "localCollectionId",
            "localCollectionIdAdded",
            "localCollectionIdRemoved"
        });

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// These are static, so they are shared by every ScbeClient. RetrieveChildren and the
        /// access-key member retrievals overwrite them just before starting a request, so they
        /// always hold the values of the most recent such call.
        /// </summary>
        internal static string parentFilterType;
        internal static string parentFilterId;
        internal static string accessKeyFilterId;


        public ScbeRequestHandle RetrieveChildren<T>(string parentType, string parentId, Action<ScbeListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {

            if ((!typeof(T).IsAChild()) || String.IsNullOrEmpty(parentId) || String.IsNullOrEmpty(parentType))
            {
                var reqHandle = new ScbeRequestHandle();
                var response = new ScbeListResponse<T>();
                response.ErrorException = new InvalidOperationException("Attemping to RetrieveChildren of non-Child type: " + typeof(T).ScbeTypeName() + " or missing parent id or parent type parms");
                DispatchResponse<T>(response, callback);
                // Same double dispatch as in RetrieveAll.
                if (scope == OperationScope.AutomaticScope)
                {
                    DispatchResponse<T>(response, callback);
                }
                return reqHandle;

            }

            var filter = GetDefaultFilterForType(typeof(T));
            filter |= FilterOptions.ChildOfParent;

            // These are set before the request starts, because the parent is not passed to
            // RetrieveAllHelper and the ChildOfParent flag alone carries no parent.
            ScbeClient.parentFilterType = parentType;
            ScbeClient.parentFilterId = parentId;

            return RetrieveAllHelper<T>(callback, scope, filter);
        }

        public ScbeRequestHandle RetrieveUsingAccessKey<T>(String accessKeyId, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if (String.IsNullOrEmpty(accessKeyId))
            {
                var response = new ScbeResponse<T>();
                if (accessKeyId == null)
                    response.ErrorException = new ArgumentNullException();
                else if (accessKeyId == "")
                    response.ErrorException = new ArgumentException();
                DispatchResponse(response, callback);
                return scbeReqHandle;
            }

            if (scope.IsLocalOperation())
            {
                // We don't keep global accessKeys, so we check our local cache.
                cache.RetrieveById<AccessKey>(scbeReqHandle, accessKeyId, response =>
                {
                    if (response.Status == ScbeResponseStatus.Completed)
                    {
                        // Both lookups ignore the creator id, because the access key and the
                        // object it points to may belong to another user.
                        cache.RetrieveById<T>(scbeReqHandle, response.Data.parent.id, callback, FilterOptions.IgnoreCreatorId);
                    }
                    else
                        DispatchResponse(new ScbeResponse<T> { Status = response.Status }, callback);
                }, FilterOptions.IgnoreCreatorId);
            }

            if (scope.IsRemoteOperation())
            {
                FilterOptions filter = GetDefaultFilterForType(typeof(T));
                filter |= FilterOptions.UseAccessKey;

                PendingRequests += 1;

                // The access key id goes where an object id normally would, and the UseAccessKey
                // filter sent with it marks it as a key.
                scbe.RetrieveById<T>(scbeReqHandle, accessKeyId,
                    response =>
                    {
                        PendingRequests -= 1;

                        if (response.Status != ScbeResponseStatus.Completed)
                        {
                            DispatchResponse<T>(response, callback, string.Format("Failed to retrieve {0} by id: {1}, ",
                                                                                  typeof(T).Name, response.HttpStatusDescription));
                            return;
                        }

                        if (scope.IsLocalOperation())
                        {
                            // Server respond with a Collection object of any type. Lets cache it and
                            // update any cached objecs with collection id or add objects if unable to
                            // fins.

                            var remoteObject = response.Data;
                            // Saved here and restored after the cache writes below, which run
                            // under the creator's id. During that window UserId reports the
                            // creator.
                            var prevUserId = this.UserId;

                            // Registration and updating records in the local cache requires proper userId.
                            this.UserId = remoteObject.creatorId;

                            // Looked up under the creator rather than the current user, matching
                            // the user id the cache writes use here.
                            T localObject = cache.RetrieveObjectByScbeIdWithUserId<T>(remoteObject.id, remoteObject.creatorId);
                            
                            if (localObject == null)
                            {
                                // The server will return a 401 if the caller doesn't have proper credentials.
                                // So, if we get the published object from the server, we will always want to
                                // store it here, since mobile clients are not concerned about privacy issues 
                                // with using the accessKey feature.
                                //
                                // Cache the access Key, then cache the new object/collection that 
                                // the access key represents.
                                AccessKey accessKey = new AccessKey();
                                accessKey.id = accessKeyId;
                                accessKey.parent = new Parent(); // Needs an accessKey's parent object w/ type set to
                                accessKey.parent.id = remoteObject.id;
                                accessKey.parent.type = typeof(T).ScbeTypeName();
                                accessKey.creatorId = remoteObject.creatorId;

                                // The access key is cached under the creator's id too, so a later
                                // local-scope RetrieveUsingAccessKey can resolve it from the
                                // cache.
                                cache.Register<AccessKey>(scbeReqHandle, accessKey, null);

                                this.cache.Register<T>(scbeReqHandle, remoteObject, registerResponse =>
                                {
                                    // Copied into the server response, which is dispatched after
                                    // UserId is restored, so the callback sees the cache outcome.
                                    response.Status = registerResponse.Status;
                                    response.Data = registerResponse.Data;
                                    response.ErrorMessage = registerResponse.ErrorMessage;
                                });
                            }
                            else
                            {
                                SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                localObject.locallyModified = false;
                                this.cache.Update(scbeReqHandle, localObject, updateResponse =>
                                {
                                    response.Status = updateResponse.Status;
                                    response.Data = updateResponse.Data;
                                    response.ErrorMessage = updateResponse.ErrorMessage;
                                });
                            }
                            this.UserId = prevUserId;
                            DispatchResponse<T>(response, callback);
                        }
                        else
                        {
                            DispatchResponse<T>(response, callback);
                        }
                    },
                    filter);
            }
            return scbeReqHandle;
         }

         public ScbeRequestHandle RetrieveCollectionMembersUsingAccessKey<T>(String accessKeyId, Action<ScbeListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if (String.IsNullOrEmpty(accessKeyId))
            {
                var response = new ScbeListResponse<T>();
                if (accessKeyId == null)
                    response.ErrorException = new ArgumentNullException();
                else if (accessKeyId == "")
                    response.ErrorException = new ArgumentException();
                DispatchResponse(response, callback);
                return scbeReqHandle;
            }

            if (scope.IsLocalOperation())
            {
                // We don't keep global collections, so we don't check our local cache for the published collection.
                RetrieveUsingAccessKey<Collection>(accessKeyId, responseCollection =>
                {
                    var remoteResponse = new ScbeListResponse<T>();
                    if (responseCollection.Status == ScbeResponseStatus.Completed)
                    {
                        Collection coll = responseCollection.Data;
                        remoteResponse.Data = cache.RetrieveCollectionMembers<T>(coll);
                        remoteResponse.Status = ScbeResponseStatus.Completed;
                    }
                    else
                    {
                        remoteResponse.ErrorException = new InvalidOperationException("Invalid Accesskey Or Not Child of Collection");
                        remoteResponse.Status = ScbeResponseStatus.Error;
                    }
                    DispatchResponse(remoteResponse, callback);
                }, OperationScope.LocalScope);
            }
            
            // Only the combined scope caches what the server returns and ties each member to the
            // collection the key points to.
            if ((scope.IsRemoteOperation()) && (scope.IsLocalOperation()))
            {
                PendingRequests += 1;

                ScbeRequestHandle scbeAKReqHandle = new ScbeRequestHandle();

                FilterOptions filter = FilterOptions.UseAccessKey;
                accessKeyFilterId = accessKeyId;

                scbe.RetrieveAll<T>(scbeReqHandle,
                    response =>
                    {
                        PendingRequests -= 1;
                        if (EmptyCollectionResponseHelper(accessKeyId, response, callback))
                            return;

                        // RetrieveUsingAccessKey below runs with the default scope and can answer
                        // twice, once from the cache and once from the server. numResponse counts
                        // the answers and bResponseDispatched remembers whether one has already
                        // produced a reply. So only the first completed answer is processed. A
                        // failure is reported only on the second answer, and only if nothing was
                        // dispatched, which leaves the caller with one reply from this branch.
                        bool bResponseDispatched = false;
                        int numResponse = 0;
                        RetrieveUsingAccessKey<Collection>(accessKeyId, responseColl =>
                        {
                            Collection coll = null;
                            numResponse += 1;
                            if (responseColl.Status != ScbeResponseStatus.Completed)
                            {
                                if (numResponse == 2)
                                    if (bResponseDispatched == false)
                                        DispatchResponse<T>(response, callback, string.Format("Failed to retrieve {0} using Accesskey:{1}, {2}, ",
                                                                                                typeof(Collection).Name, accessKeyId, response.HttpStatusDescription));                                
                                return;
                            }
                            coll = responseColl.Data;
                            if (bResponseDispatched == true)
                                return;
                            bResponseDispatched = true;
                            var prevUserId = this.UserId;

                            this.UserId = coll.creatorId;

                            List<T> localObjects = new List<T>();
                            foreach (T remoteObject in response.Data)
                            {
                                T localObject = cache.RetrieveObjectByScbeIdWithUserId<T>(remoteObject.id, remoteObject.creatorId);

                                if (localObject == null)
                                {
                                    T registerResponsePage = cache.LocalScbeObject<T>(remoteObject.clientId);
                                    if (registerResponsePage == null)
                                    {
                                        // This case implies that the client has been reset after last sync up and the remote
                                        // object was created after the last sync up at client.
                                        this.cache.Register<T>(scbeReqHandle, remoteObject, registerResponse =>
                                        {
                                            if (registerResponse.Status == ScbeResponseStatus.Completed)
                                            {
                                                localObjects.Add(registerResponse.Data);
                                                this.cache.AddToCollection<T>(scbeReqHandle, coll, registerResponse.Data,
                                                            responseAddToColl =>
                                                            {

                                                            });
                                            }
                                            
                                        });
                                    }
                                    else
                                    {
                                        // We found an object with the same clientId, so update the remote SCBE data
                                        // in our new object from existing data and save it back to the Cache.
                                        SyncLocalObjectFromRemoteObject(registerResponsePage, remoteObject);
                                        cache.UpdateLocalCollectionId<T>(registerResponsePage);
                                        cache.Update(scbeReqHandle, registerResponsePage, null);
                                        localObjects.Add(registerResponsePage);

                                    }

                                }
                                else
                                {
                                    SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                                    localObject.locallyModified = false;
                                    cache.UpdateLocalCollectionId<T>(localObject);
                                    cache.Update(scbeReqHandle, localObject, null);
                                    localObjects.Add(localObject);
                                }
                            }
                            this.UserId = prevUserId;
                            response.Data = localObjects;
                            DispatchResponse<T>(response, callback);

                        });
                    },
                    filter);                
            }
            
            // Remote only: the server list is returned as is, with nothing written to the cache.
            if ((scope.IsRemoteOperation()) && (!scope.IsLocalOperation()))
            {
                PendingRequests += 1;

                FilterOptions filter = FilterOptions.None;
                filter |= FilterOptions.UseAccessKey;
                accessKeyFilterId = accessKeyId;

                scbe.RetrieveAll<T>(scbeReqHandle,
                    response =>
                    {
                        PendingRequests -= 1;
                        if (EmptyCollectionResponseHelper(accessKeyId, response, callback))
                            return;
                        else
                        {
                            DispatchResponse<T>(response, callback);
                        }
                        
                    },
                    filter);
            }
            return scbeReqHandle;
        }

        private bool EmptyCollectionResponseHelper<T>(String accessKeyId, ScbeListResponse<T> response, Action<ScbeListResponse<T>> callback) where T : ScbeObject, new()
        {

            if (response.Status != ScbeResponseStatus.Completed)
            {
                DispatchResponse<T>(response, callback, string.Format("Failed to retrieve {0}: {1}, ",
                                                              typeof(T).Name, response.HttpStatusDescription));
                return true;
            }
            // An empty list is ambiguous: the key may point to an empty collection or may not
            // resolve at all. A remote collection lookup with the same key decides, turning the
            // reply into an error if the key does not resolve. Returning true tells the caller the
            // response has already been dispatched.
            if (response.Data == null || response.Data.Count == 0)
            {
                RetrieveUsingAccessKey<Collection>(accessKeyId, checkCollectionResponse =>
                {
                    if (checkCollectionResponse.Status != ScbeResponseStatus.Completed)
                    {
                        response.ErrorException = new InvalidOperationException("Invalid Accesskey Or Not Child of Collection");
                        response.Status = ScbeResponseStatus.Error;
                        DispatchResponse<T>(response, callback);
                        return;
                    }
                    else
                    {
                        DispatchResponse<T>(response, callback);
                    }

                }, OperationScope.RemoteScope);
                return true;
            }
            return false;
        }
                   

         public ScbeRequestHandle RetrieveShared<T>( Action<ScbeListResponse<T>> callback ) where T: ScbeObject, new()
         {
            var reqHandle = new ScbeRequestHandle();
            var filter = FilterOptions.ExcludeCreatorId;
            var response = new ScbeListResponse<T>();
            response.RequestHandle = reqHandle;
             // Retrieve locally stored access key objects so we know which objects have been shared.
            List<AccessKey> listAK = null;
            cache.RetrieveAll<AccessKey>(reqHandle,
                                            retrieveAllAKResponse =>
                                            {
                                                response.Status = retrieveAllAKResponse.Status;
                                                response.ErrorMessage = retrieveAllAKResponse.ErrorMessage;
                                                listAK = retrieveAllAKResponse.Data;
                                                if ((typeof(T) == typeof(AccessKey)) && (retrieveAllAKResponse.Status == ScbeResponseStatus.Completed))
                                                {
                                                     // Cast List<AccessKey> to List<T>
                                                     var listT = listAK as List<T>;
                                                    if (listT != null)
                                                     {
                                                        response.Data = listT;
                                                    }
                                                }
                                                else if ((retrieveAllAKResponse.Status == ScbeResponseStatus.Completed) && (listAK != null) && (listAK.Count() > 0))
                                                {
                                                    // Only keys whose parent type matches T's SCBE name
                                                    // are used. Each target is looked up under the key's
                                                    // creator, since shared objects carry another user's
                                                    // id.
                                                    var akChildrenOfType = from child in listAK where child.parent != null && child.parent.type.Equals(typeof(T).ScbeTypeName()) select child;

                                                    foreach (AccessKey ak in akChildrenOfType)
                                                    {
                                                        var item = cache.RetrieveObjectByScbeIdWithUserId<T>(ak.parent.id, ak.creatorId);
                                                        if (item != null)
                                                        { 
                                                            response.Data.Add(item); 
                                                        }
                                                    }
                                                }
                                                else if (retrieveAllAKResponse.Status == ScbeResponseStatus.Completed)
                                                {
                                                    response.Data = new List<T>();
                                                }
                                                DispatchResponse<T>(response, callback);
                                            },
                                            filter);
            return reqHandle;
        }



        /// <summary>
        /// 
        /// This method is added to mitigate the impact of low memory scenario of the phone. When we
        /// synchronize with server, at first we call retrieveAll with page size 25 items and get the 
        /// result back.  We process this list and update local DB.  We repeat this process all server returns 
        /// all the objects.  Since the above flow processes fairly large number of records from server each time
        /// we found that while scanning through server objects phone runs into low memory situation.  In this
        /// call we retrieve records page by page and process objects one page at a time so that we don't hit
        /// memory pressure.  It does take a bit more time and takes up to 2000 API calls.
        /// 
        /// Note that once synchronization operation is complete app will go to normal operation of synchronization
        /// 
        /// </summary>
        internal ScbeRequestHandle SynchronizeLowMem<T>(Action<ScbeResponse> callback) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            if (String.IsNullOrEmpty(UserId))
            {
                DispatchResponse(new ScbeResponse { ErrorException = new InvalidOperationException("UserId not specified before synchronizing") }, callback);
                return scbeReqHandle;
            }

            //
            // This is used to fetch records from the LAST sync time.
            //
            long lastSyncTime = cache.RetrieveLastSyncTime<T>(this.UserId);

            if (lastSyncTime < 0)
            {
                DispatchResponse(new ScbeResponse { ErrorException = new Exception("Unable to retrieve lastSyncTime") }, callback);
                return scbeReqHandle;
            }

            //
            // This stores the lastSyncTime of _this_ synchronization operation to be used for the next synchronization operation. We
            // have to be careful not to update this too early, since the objects may not be returned until we call RetrieveEachPage.
            //
            long newSyncTime = -1;

            // 
            // Active and deleted objects are only retrieved together for soft-delete collections;
            // otherwise, just active objects are retrieved.
            //
            bool bIsACollection = false;
            bool bSoftDeleteSupported = typeof(T).SupportsSoftDelete();
 
            // bIsACollection is false, so this filter is always FilterOptions.Active in this mode.
            FilterOptions filter = (bIsACollection && bSoftDeleteSupported) ? FilterOptions.Active | FilterOptions.Deleted : FilterOptions.Active;

            int newObjects = 0, updatedObjects = 0, deletedObjects = 0;

            int saveReqPageSize = scbe.RequestPageSize; // cache it so that we can restore user's setting upon completion
            // Five objects per page keeps each page handler's lists small. The caller's value is
            // restored in the completion handler, and until then the shared backend uses 5 for
            // every request.
            scbe.RequestPageSize = 5;                   // so that we can process items as quickly as possible, while generating less pressure on the memory
            scbe.RetrieveEachPage<T>(scbeReqHandle,
                // Each page that's captured by the engine, will call the handler as defined below
                pageResponse =>
                {
                    var response = ProcessSynchronizeList<T>(scbeReqHandle, pageResponse);

                    // Increment in-process tallies and get the latest timestamp from the individual response
                    newObjects += response.New.Count;
                    updatedObjects += response.Updated.Count;
                    deletedObjects += response.Deleted.Count;
                    // This is overwritten by each page, so it ends as the timestamp of the last
                    // page processed. It stays -1 if no page arrives.
                    newSyncTime = response.Timestamp;

                    // Clear the Response object bits and try to force garbage collection
                    pageResponse.Data.Clear(); pageResponse = null; response.New.Clear(); response.Updated.Clear(); response.Deleted.Clear(); response = null;
                    GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect();
                },
                // Once the complete transfer is complete, we end up confirming some of the unknowns in the above response for successfull operation
                success =>
                {
                    var response = new ScbeResponse();

                    if (success)
                    {
                        response.Status = ScbeResponseStatus.Completed;
                        response.HttpStatusDescription = string.Format("Synchronized {0}/{1}/{2}", newObjects, updatedObjects, deletedObjects);
                    }
                    else
                    {
                        response.Status = ScbeResponseStatus.Error;
                        response.HttpStatusDescription = "Failed to synchronize";
                    }

                    // For the obvious reason
                    UpdateLastSyncTime<T>(newSyncTime);
                    // restore user's setting for requestPageSize
                    scbe.RequestPageSize = saveReqPageSize;

                    GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect();

                    // Local changes are pushed only after the pull and the sync-time update, in
                    // the same order as Synchronize.
                    DeviceToCloud<T>(scbeReqHandle, localChangesResponse =>
                                                       {
                                                           localChangesResponse.Data.Clear();
                                                           localChangesResponse.Data = null;

                                                           if (localChangesResponse.Status == ScbeResponseStatus.Completed)
                                                           {
                                                               DispatchResponse(response, callback);
                                                               return;
                                                           }

                                                           var syncResponse = new ScbeSynchronizeResponse<T>(localChangesResponse);
                                                           DispatchResponse<T>(syncResponse, (Action<ScbeSynchronizeResponse<T>>)callback, string.Format("Failed to synchronize local {0}", typeof(T).Name));
                                                       } );
                                                    },
                filter,
                lastSyncTime);

            return scbeReqHandle;
        }

        /// <summary>
        /// True while a Synchronize holds the semaphore.
        /// </summary>
        public bool IsSynchronizing { get { return syncSemaphore.CurrentCount <= 0; } }
        public ScbeRequestHandle Synchronize<T>(Action<ScbeSynchronizeResponse<T>> callback) where T : ScbeObject, new()
        {
            var scbeReqHandle = new ScbeRequestHandle();

            // The count is one, so only one Synchronize runs at a time. Wait blocks the calling
            // thread, not just the operation, until the running sync releases. Every exit below
            // releases before dispatching, so a callback that starts the next Synchronize finds
            // the semaphore free. A return path that skipped Release would leave IsSynchronizing
            // true and block all later calls.
            syncSemaphore.Wait();

            if (!typeof(T).SupportsSync())
            {
                var syncResponse = new ScbeSynchronizeResponse<T>();
                syncResponse.ErrorException = new InvalidOperationException("Data  model: " + typeof(T).ScbeTypeName() + " is not Synchronizeable");
                syncSemaphore.Release();
                DispatchResponse<T>(syncResponse, callback);
                return scbeReqHandle;
            }

            if (String.IsNullOrEmpty(UserId))
            {
                var syncResponse = new ScbeSynchronizeResponse<T>();
                syncResponse.ErrorException = new InvalidOperationException("UserId not specified before synchronizing");
                syncSemaphore.Release();
                DispatchResponse<T>(syncResponse, callback);
                return scbeReqHandle;
            }

            //
            // This is used to fetch records from the LAST sync time.
            //
            long lastSyncTime = cache.RetrieveLastSyncTime<T>(this.UserId);

            if (lastSyncTime < 0)
            {
                var syncResponse = new ScbeSynchronizeResponse<T>();
                syncResponse.ErrorException = new Exception("Unable to retrieve lastSyncTime");
                syncSemaphore.Release();
                DispatchResponse<T>(syncResponse, callback);
                return scbeReqHandle;
            }

            // Find out whether cache contains objects of type T
            bool cacheIsEmpty = !cache.HasRemoteObjects<T>();

            // If cache is empty, then we should ask for deleted objects as well. Retrieve both active and inactive objects.
            // If cache is populated, just get the new/updated objects.
            bool bSoftDeleteSupported = typeof(T).SupportsSoftDelete();

            FilterOptions filter = (cacheIsEmpty && bSoftDeleteSupported) ? FilterOptions.Active | FilterOptions.Deleted : FilterOptions.Active;

            PendingRequests += 1;

            scbe.RetrieveAllSince<T>(scbeReqHandle,
                                     retrieveResponse =>
                                     {
                                         PendingRequests -= 1;
                                         ScbeSynchronizeResponse<T> response = null;

                                         if (retrieveResponse.Status != ScbeResponseStatus.Completed)
                                         {
                                             response = new ScbeSynchronizeResponse<T>(retrieveResponse);
                                             syncSemaphore.Release();
                                             DispatchResponse<T>(response, callback, string.Format("Failed to synchronize {0}: {1}, ",
                                                                                                typeof(T).Name, response.HttpStatusDescription));
                                             return;
                                         }

                            // Register remote objects in the cache if the cache is empty.
                            // this is optimized for initial synchronization
                            if (cacheIsEmpty)
                            {
                                response = new ScbeSynchronizeResponse<T>(retrieveResponse);
                                cache.Register(scbeReqHandle, retrieveResponse.Data, registerResponse =>
                                {
                                    if (registerResponse.Status == ScbeResponseStatus.Completed)
                                    {
                                        response.New.AddRange(registerResponse.Data);
                                    }
                                });
                            }

                            // Sync what's already in the server against the local cache
                            else
                            {
                                response = ProcessSynchronizeList<T>(scbeReqHandle, retrieveResponse);

                            }

                            //
                            // Enforce memberLimit if it is enabled on the server.
                            // 
                            if (typeof(T).SupportsMemberLimit())
                            {
                                cache.EnforceMemberLimit<T>(0);
                            }

                            //
                            // Sync Server Collection Members to local cache.
                            //
                            if (typeof(T).SupportsCollections())
                            {
                                cache.SyncServerCollectionInfoToDevice<T>();
                            }
                            //
                            // Set lastSyncTime to cloudSyncTime
                            //
                            UpdateLastSyncTime<T>(retrieveResponse.Timestamp);

                            DeviceToCloud<T>(scbeReqHandle, localChangesResponse =>
                                                               {
                                                                   if (localChangesResponse.Status == ScbeResponseStatus.Completed)
                                                                   {
                                                                       syncSemaphore.Release();
                                                                       DispatchResponse<T>(response, callback);
                                                                   }
                                                                   else
                                                                   {
                                                                       var syncResponse = new ScbeSynchronizeResponse<T>(localChangesResponse);
                                                                       syncSemaphore.Release();
                                                                       DispatchResponse<T>(syncResponse, callback, string.Format("Failed to synchronize local {0}", typeof(T).Name));
                                                                   }
                                                               } );
                                     },
                                     filter, lastSyncTime);

            return scbeReqHandle;
        }

        /// <summary>
        /// Values of zero or less are not stored, so a run with no server timestamp keeps the
        /// previous one. The FavoritesUser update below is sent for favoritePlace whatever the
        /// value.
        /// </summary>
        private void UpdateLastSyncTime<T>(long lastSyncTime) where T : ScbeObject, new()
        {
            if (lastSyncTime > 0)
            {
                cache.UpdateLastSyncTime<T>(UserId, lastSyncTime);
            }
            //
            // If we synchronized favorites, ask the server to update lastSyncTime in FavoritesUser object. This is required
            // for the cloud to cache the lastSyncTime & send it in a Geofencing push notification payload.
            //
            var type = typeof(T).ScbeTypeName();
            if (type == "favoritePlace")
            {
                var favUser = new FavoritesUser();
                favUser.lastSyncTime = lastSyncTime;
                favUser.id = this.UserId;

            // Call user.update and if that fails, call user.register regardless of the result of the latter.
                Update<FavoritesUser>(favUser, updResponse =>
                    {
                        if (updResponse.Status != ScbeResponseStatus.Completed)
                        {
                            Register<FavoritesUser>(favUser, regResponse =>
                                 {
                                 }, OperationScope.RemoteScope);
                        }
                    }, OperationScope.RemoteScope);
            }
        }



        /// <summary>
        /// Applies a list of server changes to the cache and reports them as New, Updated and
        /// Deleted. Objects with pending local changes are skipped. Deleted objects stay in the
        /// cache as rows carrying the server's deleted flag.
        /// </summary>
        private ScbeSynchronizeResponse<T> ProcessSynchronizeList<T>(ScbeRequestHandle scbeReqHandle, ScbeListResponse<T> retrieveResponse) where T : ScbeObject, new()
        {
            var newObjects = new List<T>();
            var updatedObjects = new List<T>();

            // The intent here is to populate the ScbeSynchronizeResponse results so that the user knows exactly 
            // which objects we had trouble registering/updating locally. Unfortunately, due to the mechanics of the 
            // register/update operations, we don't know that at the time of the calls to keep from making two calls
            // to the engine, or otherwise chaining something together to keep state across the call-chain.
            //
            ScbeSynchronizeResponse<T> response = new ScbeSynchronizeResponse<T>(retrieveResponse);

            // Each RetrieveById callback must finish before the loop continues. newObjects and
            // updatedObjects are used right after the loop, and the returned lists are complete
            // only if every callback has already run.
            foreach (var remoteObject in retrieveResponse.Data)
            {
                cache.RetrieveById<T>(scbeReqHandle, remoteObject.id, cacheResponse =>
                {
                    T localObject = cacheResponse.Data;

                    if (localObject == null)
                    {
                        
                        // This is the unlikely case where a totally offline clientObject has indeed 
                        // created an object locallyu, registered it on a server, then the user
                        // blew their data away on the device.  The device has no knowledge of the server
                        // object all of a sudden.

                        localObject = cache.LocalScbeObject<T>(remoteObject.clientId);

                        if (localObject == null)
                        {
                            if (remoteObject.deleted == true)
                            {
                                //
                                // This is the unlikely case where a server object has been hard-deleted from 
                                // the device, then a soft-delete operation was applied to the server (again,
                                // the device shouldn't be receiving the object) by another user then the object
                                // is synchronized by another device.
                                //
                            }
                            else
                            {
                                newObjects.Add(remoteObject);
                            }
                        }


                        // An object found by clientId is written back at once rather than batched,
                        // and is reported as Updated. Its locallyModified flag is left as it was.
                        if (localObject != null)
                        {
                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                            cache.Update(scbeReqHandle, localObject, null);
                            response.Updated.Add(localObject);
                        }
                    }
                    else
                    {
                        // A remote deletion is applied even to an object with local changes.
                        // locallyModified is on the sync blacklist, so such an object keeps its
                        // flag, and DeviceToCloud still sends it, now carrying the server's
                        // values.
                        if (remoteObject.deleted == true)
                        {
                            // Remote Object was deleted, sync local object w/ remote object and add to "Deleted" list.
                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                            // Written in the batch update below; the row is kept rather than
                            // removed.
                            updatedObjects.Add(localObject);
                            response.Deleted.Add(localObject);
                        }
                        else if (localObject.locallyModified == false)
                        {
                            // Remote object was an object we had locally and we hadn't modified locally (which cloud sync would
                            // have cleared out earlier, thus marking us as still unmodified). Sync local object w/ remote object 
                            // and add to "Updated" list simply because it's ambiguous to determine what exactly changed.
                            SyncLocalObjectFromRemoteObject(localObject, remoteObject);
                            updatedObjects.Add(localObject);
                            response.Updated.Add(localObject);
                        }
                    }
                });
            }

            //
            // We need to update these after all the RetrieveByIds complete
            //
            if (newObjects.Count > 0)
            {
                // One bulk registration for all new objects. response.New gets only what the cache
                // reports as registered.
                cache.Register<T>(scbeReqHandle, newObjects, registerResponse => { if (registerResponse.Status == ScbeResponseStatus.Completed) response.New.AddRange(registerResponse.Data); newObjects.Clear(); newObjects=null; });
            }

            if (updatedObjects.Count > 0)
            {
                // One bulk write for deleted and refreshed objects; no per-object result is
                // collected.
                cache.Update(scbeReqHandle, updatedObjects);
                updatedObjects.Clear(); updatedObjects=null;
            }

            return response;
        }

        /// <summary>
        /// Pushes every locally modified object of type T to the server, then the pending
        /// collection membership changes, and then calls the callback once. Objects without a
        /// server id are registered, and the rest are updated.
        /// </summary>
        private void DeviceToCloud<T>(ScbeRequestHandle scbeReqHandle, Action<ScbeListResponse<T>> callback) where T : ScbeObject, new()
        {
            cache.RetrieveLocallyModified<T>(scbeReqHandle, locallyModifiedResponse =>
            {
                if (locallyModifiedResponse.Status != ScbeResponseStatus.Completed)
                {
                    callback(locallyModifiedResponse);
                    return;
                }

                var locallyModifiedObjects = locallyModifiedResponse.Data;
                var newObjects = locallyModifiedObjects.Where(lmo => lmo.id == null).ToList();
                var updatedObjects = locallyModifiedObjects.Where(lmo => lmo.id != null).ToList();

                // Updates are sent one by one, but all new objects go in a single Register call,
                // so the batch counts as one operation. Example: 3 objects with ids and 2 without
                // give opCount 4. The last of the four handlers to return starts the
                // collection-member sync and then the callback.
                int opCount = updatedObjects.Count() + (newObjects.Count() > 0 ? 1 : 0);
                if (opCount == 0)
                {
                    // Even with no object to push, pending collection membership changes are still
                    // sent.
                    SyncLocalCollectionMemberChanges<T>(() => callback(locallyModifiedResponse));
                    return;
                }
                // These handlers serve RemoteScope calls, which never touch the cache, so the
                // handler itself clears the flag and writes the server copy back. A failed update
                // leaves the object flagged, so the next sync sends it again. The final callback
                // gets locallyModifiedResponse whatever the individual results were.
                Action<ScbeResponse<T>> updateHandler = response =>
                {
                    opCount--;
                    if (response.Status == ScbeResponseStatus.Completed)
                    {
                        var updatedObject = response.Data;
                        updatedObject.locallyModified = false;
                        cache.Update(scbeReqHandle, response.Data);
                    }
                    if (opCount == 0)
                    {
                        SyncLocalCollectionMemberChanges<T>(() => callback(locallyModifiedResponse));
                    }

                };

                Action<ScbeMultiCreateResponse<T>> registerHandler = response =>
                {
                    opCount--;
                    if (response.Status == ScbeResponseStatus.Completed)
                    {
                        foreach (var registeredObject in response.Data)
                        {
                            registeredObject.locallyModified = false;
                        }
                        cache.Update(scbeReqHandle, response.Data);
                    }
                    if (opCount == 0)
                    {
                       SyncLocalCollectionMemberChanges<T>(() => callback(locallyModifiedResponse));
                    }
                };

                foreach (var updatedObject in updatedObjects)
                {
                    Update( updatedObject, updateHandler, OperationScope.RemoteScope);
                }

                if (newObjects.Count() > 0)
                {
                    Register(newObjects, registerHandler, OperationScope.RemoteScope);
                }
            });
        }

        /// <summary>
        /// Sends membership changes recorded in the cache for objects of type T. The callback runs
        /// once, after every member's addition and removal chain has ended.
        /// </summary>
        private void SyncLocalCollectionMemberChanges<T>(System.Action callback) where T : ScbeObject, new()
        {
            // Retrieve all the objects that were added to or removed from collections on local device
            var membersWithCollectionChanges = cache.RetrieveMembersWithCollectionChanges<T>();

            // Number of outstanding cloud additions and removals
            var opCount = 0;

            // With nothing to send, the callback still runs exactly once.
            if (membersWithCollectionChanges.Count == 0)
            {
                callback();
                return;
            }

            foreach (var member in membersWithCollectionChanges)
            {
                // Get a list of collections the local object was added to since last sync.
                var collectionsToBeAddedTo = cache.RetrieveCollectionsChangesForMember<T>(member, true);
                var collectionsToBeRemovedFrom = cache.RetrieveCollectionsChangesForMember<T>(member, false);

                // The first pass only totals pending additions and removals, so the completion
                // count is known before any request starts. The second pass asks the cache for the
                // same lists again. Example: member A with 2 additions and 1 removal, and member B
                // with 1 removal, give opCount 4. A's chain subtracts 2 then 1, B's subtracts 0
                // then 1, and the callback fires when the total reaches 0.
                opCount += collectionsToBeAddedTo.Count + collectionsToBeRemovedFrom.Count;
            }

            if (opCount == 0)
            {
                callback();
                return;
            }

            foreach (var member in membersWithCollectionChanges)
            {
                // Get a list of collections the local object was added to/removed from since last sync.
                var collectionsToBeAddedTo = cache.RetrieveCollectionsChangesForMember<T>(member, true);
                var collectionsToBeRemovedFrom = cache.RetrieveCollectionsChangesForMember<T>(member, false);

                if (collectionsToBeAddedTo.Count > 0 || collectionsToBeRemovedFrom.Count > 0)
                {
                    // For each member, removals start only after all of its additions have been
                    // tried.
                    SyncAddToCollectionChanges(collectionsToBeAddedTo, member, () =>
                    {
                        opCount -= collectionsToBeAddedTo.Count;
                      SyncRemoveFromCollectionChanges(collectionsToBeRemovedFrom, member, () =>
                        {
                          opCount -= collectionsToBeRemovedFrom.Count;
                          if (opCount == 0)
                          {
                                         callback();
                          }

                        });
                    });
                }

            }
        }

        private void SyncAddToCollectionChanges<T>(List<Collection> collections, T scbeObject, System.Action callback) where T : ScbeObject, new()
        {
            if (collections.Count == 0)
            {
                callback();
                return;
            }

            // A fresh list is made at each step so the caller's list stays untouched.
            // SyncLocalCollectionMemberChanges subtracts that list's Count once this chain ends,
            // so removing from it directly would throw off opCount.
            var remainingCollections = new List<Collection>(collections);
            var collectionToAddTo = remainingCollections.First();
            remainingCollections.Remove(collectionToAddTo);
            // Additions go one at a time, each started from the previous one's callback. The chain
            // moves on whether or not an addition succeeded, so the final callback means every
            // collection was tried, not that all were added. RemoteScope rejects an object whose
            // id is null, which is why this sync runs only after DeviceToCloud's registrations
            // have come back.
            this.AddToCollection(collectionToAddTo, scbeObject, response =>
            {
                if (response.Status == ScbeResponseStatus.Completed)
                {
                    cache.Update(null, response.Data);
                    cache.UpdateLocalCollectionAddedId<T>(response.Data, collectionToAddTo.formatId());
                }

                SyncAddToCollectionChanges(remainingCollections, scbeObject, callback);
            },
            OperationScope.RemoteScope);
        }

        private void SyncRemoveFromCollectionChanges<T>(List<Collection> collections, T scbeObject, System.Action callback) where T : ScbeObject, new()
        {
            if (collections.Count == 0)
            {
                callback();
                return;
            }

            var remainingCollections = new List<Collection>(collections);
            var collectionToRemoveFrom = remainingCollections.First();
            remainingCollections.Remove(collectionToRemoveFrom);
            // Same one-at-a-time chain as the additions. Each removal is attempted regardless of
            // whether the previous one succeeded.
            this.RemoveFromCollection(collectionToRemoveFrom, scbeObject, response =>
            {
                if (response.Status == ScbeResponseStatus.Completed)
                {
                    cache.Update(null, response.Data);
                    cache.UpdateLocalCollectionRemovedId<T>(response.Data, collectionToRemoveFrom.formatId());
                }

                SyncRemoveFromCollectionChanges(remainingCollections, scbeObject, callback);
            }
            , OperationScope.RemoteScope);
        }



        #region Local store, answered at once

        /// <summary>
        /// The objects of type T in the local store; deleted ones only when asked for.
        /// </summary>
        public List<T> RetrieveAll<T>(bool includeDeleted) where T : ScbeObject, new()
        {
            List<T> result = new List<T>();
            cache.RetrieveAll<T>(new ScbeRequestHandle(), response => { if (response.Data != null) result = response.Data; }, includeDeleted ? FilterOptions.Deleted : FilterOptions.None);
            return includeDeleted ? result : result.Where(item => !item.deleted).ToList();
        }

        /// <summary>
        /// The stored favourite place or collection with the local id, or null.
        /// </summary>
        public ScbeObject Retrieve(int localId)
        {
            return (ScbeObject)cache.LocalScbeObject<FavoritePlace>(localId) ?? cache.LocalScbeObject<Collection>(localId);
        }

        /// <summary>
        /// Deletes the stored favourite place or collection with the local id; false when there is none or the store refuses.
        /// </summary>
        public bool TryDelete(int localId)
        {
            ScbeResponse result = null;
            var favorite = cache.LocalScbeObject<FavoritePlace>(localId);
            if (favorite != null)
            {
                Delete(favorite, response => result = response, OperationScope.LocalScope);
            }
            else
            {
                var collection = cache.LocalScbeObject<Collection>(localId);
                if (collection != null)
                {
                    Delete(collection, response => result = response, OperationScope.LocalScope);
                }
            }

            return IsCompleted(result);
        }

        /// <summary>
        /// Deletes each of the objects from the local store.
        /// </summary>
        public void DeleteAll<T>(IEnumerable<T> localObjects) where T : ScbeObject, new()
        {
            foreach (var localObject in localObjects.Where(item => item != null).ToList())
            {
                Delete(localObject, null, OperationScope.LocalScope);
            }
        }

        /// <summary>
        /// Gives the stored collection with the local id the name and description of the one given.
        /// </summary>
        public bool TryUpdate(int localId, Collection collection)
        {
            var stored = cache.LocalScbeObject<Collection>(localId);
            if (stored == null || collection == null)
            {
                return false;
            }

            stored.name = collection.name;
            stored.description = collection.description;
            ScbeResponse<Collection> result = null;
            Update(stored, response => result = response, OperationScope.LocalScope);
            return IsCompleted(result);
        }

        /// <summary>
        /// Stores the object under the client key: it replaces the object stored under that key, or is added
        /// as a new one. Returns the stored object, or null when the store refuses.
        /// </summary>
        public T InsertUpdate<T>(T localObject, string clientKey, Action<ScbeResponse<T>> callback = null) where T : ScbeObject, new()
        {
            ScbeResponse<T> result = null;
            var stored = cache.LocalScbeObject<T>(clientKey);
            localObject.clientId = clientKey;
            if (stored != null)
            {
                localObject.localId = stored.localId;
                Update(localObject, response => result = response, OperationScope.LocalScope);
            }
            else
            {
                localObject.localId = 0;
                Register(localObject, response => result = response, OperationScope.LocalScope);
            }

            DispatchResponse<T>(result, callback);
            return IsCompleted(result) ? result.Data : null;
        }

        /// <summary>
        /// Adds the new favourite place or collection to the local store.
        /// </summary>
        public bool TryAdd(ScbeObject localObject)
        {
            ScbeResponse result = null;
            if (localObject is FavoritePlace)
            {
                Register((FavoritePlace)localObject, response => result = response, OperationScope.LocalScope);
            }
            else if (localObject is Collection)
            {
                Register((Collection)localObject, response => result = response, OperationScope.LocalScope);
            }

            return IsCompleted(result);
        }

        /// <summary>
        /// Makes the object a member of the collection (one collection, many members).
        /// </summary>
        public bool InsertObject1N<T>(T member, Collection collection) where T : ScbeObject, new()
        {
            ScbeResponse<T> result = null;
            AddToCollection(collection, member, response => result = response, OperationScope.LocalScope);
            return IsCompleted(result);
        }

        /// <summary>
        /// Takes the member out of the collection.
        /// </summary>
        public bool TryUnlinkCollectionMember<T>(Collection collection, T member) where T : ScbeObject, new()
        {
            ScbeResponse<T> result = null;
            RemoveFromCollection(collection, member, response => result = response, OperationScope.LocalScope);
            return IsCompleted(result);
        }

        /// <summary>
        /// Deletes every collection of the user from the local store.
        /// </summary>
        public void TryDeleteAllMyCollection()
        {
            DeleteAll(RetrieveAll<Collection>(false));
        }

        /// <summary>
        /// Takes every member of type T out of every collection.
        /// </summary>
        public void TryUnlinkAllCollectionMembers<T>() where T : ScbeObject, new()
        {
            foreach (var collection in RetrieveAll<Collection>(true))
            {
                foreach (var member in cache.RetrieveCollectionMembers<T>(collection))
                {
                    TryUnlinkCollectionMember(collection, member);
                }
            }
        }

        /// <summary>
        /// Takes every favourite place out of all the collections it is a member of.
        /// </summary>
        public void TryUnlinkAllFavoritePlacesMemberships()
        {
            foreach (var favorite in RetrieveAll<FavoritePlace>(true))
            {
                foreach (var collection in cache.RetrieveCollections(favorite))
                {
                    TryUnlinkCollectionMember(collection, favorite);
                }
            }
        }

        /// <summary>
        /// False when two stored favourite places share a client key.
        /// </summary>
        public bool IsFavoritePlaceKeyUnique()
        {
            return cache.Count<FavoritePlace>(FilterOptions.Deleted) == RetrieveAll<FavoritePlace>(true).Count;
        }

        /// <summary>
        /// When an object of type T was last changed (its newest update or creation time), or the start of file times (1601) when there is none, so that callers can compare it as a file time.
        /// </summary>
        public DateTime RetrieveLatestTimeStamp<T>() where T : ScbeObject, new()
        {
            var objects = RetrieveAll<T>(true);
            if (objects.Count == 0)
            {
                return DateTime.FromFileTimeUtc(0);
            }

            long newest = objects.Max(item => Math.Max(item.updatedTime, item.createdTime));
            return new DateTime(newest * 10000 + 621355968000000000, DateTimeKind.Utc);
        }

        /// <summary>
        /// Starts a change of the local store from its rows: objects kept in memory are read again.
        /// </summary>
        public void BeginUpdateDataStore()
        {
            cache.ClearCache();
        }

        /// <summary>
        /// Forgets when objects of type T were last synchronized, so the next sync fetches them all.
        /// </summary>
        public void ResetSyncTime<T>() where T : ScbeObject, new()
        {
            UpdateLastSyncTimeLocal<T>(0);
        }

        /// <summary>
        /// Forgets when favourite places and collections were last synchronized and the objects kept in memory.
        /// </summary>
        public void ClearSync()
        {
            ResetSyncTime<FavoritePlace>();
            ResetSyncTime<Collection>();
            cache.ClearCache();
        }

        private static bool IsCompleted(ScbeResponse response)
        {
            return response != null && response.Status == ScbeResponseStatus.Completed;
        }

        #endregion
    }
}
