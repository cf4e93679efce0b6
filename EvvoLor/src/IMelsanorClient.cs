using System;
using System.Collections.Generic;
using EvvoLor.DataModel;
using System.ComponentModel;

namespace EvvoLor
{
    /// <summary>
    /// Flags enum, so scopes combine with bitwise OR and are tested with bitwise AND; values must
    /// stay distinct powers of two.
    /// </summary>
    [Flags]
    public enum OperationScope
    {
        /// <summary>
        /// Operate on the on-device database only.
        /// </summary>
        LocalScope = 0x1,
        /// <summary>
        /// Operate on the cloud backend only.
        /// </summary>
        RemoteScope = 0x2,
        /// <summary>
        /// Both bits set, so any check for either LocalScope or RemoteScope succeeds; this is the
        /// default for every scoped operation below.
        /// </summary>
        AutomaticScope = LocalScope | RemoteScope,
        /// <summary>
        /// Names the callers use for the scope of both.
        /// </summary>
        All = AutomaticScope,
        Default = AutomaticScope,
        Synchronized = AutomaticScope
    }

    /// <summary>
    /// Public entry point for apps. Most operations are asynchronous and return a
    /// MelsanorRequestHandle, report through the callback, and default to AutomaticScope. The
    /// collection queries and local operations return their results directly.
    /// </summary>
    public interface IScbeClient
    {
        #region Request Tokens
        // Current Bearer Token
        string BearerToken { get; set; }

        // Number of pending requests.
        int PendingRequests { get; }

        // Provides notification when any bound data property has updated.
        event PropertyChangedEventHandler PropertyChanged;

        // Global timeout for all requests (seconds)
        int Timeout { get; set; }

        // User's Country (ISO 3166)
        string UserCountry { get; set; }

        // User's Id (nil for internal, "anonymous" for anonymous user)
        string UserId { get; set; }
        #endregion

        #region CRUD Operations
        // Delete local and remote version of object
        ScbeRequestHandle Delete<T>(T localObject, Action<ScbeResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Delete all data for user
        ScbeRequestHandle DeleteUserData<T>(Action<ScbeResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Register list of local objects (create in EvvoLor and at local if enabled)
        ScbeRequestHandle Register<T>(List<T> localObjects, Action<ScbeMultiCreateResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Register local object (create in EvvoLor and at local if enabled)
        ScbeRequestHandle Register<T>(T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Retrieve all instances of type T
        ScbeRequestHandle RetrieveAll<T>(Action<ScbeListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Retrieve instance of MelsanorObject of type T
        ScbeRequestHandle RetrieveById<T>(string id, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Update local and remote version of object
        ScbeRequestHandle Update<T>(T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();
        #endregion

        #region Collection Operations
        // Add a MelsanorObject to a given collection
        ScbeRequestHandle AddToCollection<T>(Collection collection, T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Remove a MelsanorObject from a given collection
        ScbeRequestHandle RemoveFromCollection<T>(Collection collection, T localObject, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Retrieve local collections members
        List<T> RetrieveCollectionMembers<T>(Collection collection) where T : ScbeObject, new();

        // Retrieve local collections for object
        List<Collection> RetrieveCollections<T>(T localObject) where T : ScbeObject, new();
        #endregion

        #region Synchronization
        // Synchronize local objects with backend server.
        ScbeRequestHandle Synchronize<T>(Action<ScbeSynchronizeResponse<T>> callback) where T : ScbeObject, new();
        #endregion

        #region Advanced Use Cases
        // Retrieve all instances of type T with a given parent type and parent ID
        ScbeRequestHandle RetrieveChildren<T>(string parentType, string parentId, Action<ScbeListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Retrieve collection
        ScbeRequestHandle RetrieveCollectionMembersUsingAccessKey<T>(string accessKeyId, Action<ScbeListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Retrieve using access key
        ScbeRequestHandle RetrieveUsingAccessKey<T>(string accessKeyId, Action<ScbeResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : ScbeObject, new();

        // Retrieves all instances of type T created by anyone with the creator_ignore field turned off.
        ScbeRequestHandle RetrieveShared<T>(Action<ScbeListResponse<T>> callback) where T : ScbeObject, new();
        #endregion

        #region Notifications
        // Request to receive Notifications
        ScbeRequestHandle RequestNotifications(string appChannelName, string emailAddress, string language, string phone, Action<ScbeNotificationResponse> callback);
        #endregion

        #region Local Operations
        // Return count of objects of given type
        int Count<T>() where T : ScbeObject, new();

        // Local only version of RetrieveByID
        T LocalScbeObject<T>(int localId) where T : ScbeObject, new();

        // Local only version of LastSyncTime, requires synchronization to be active to decorate
        long RetrieveLastSyncTime<T>() where T : ScbeObject, new();

        // Update the last sync time
        void UpdateLastSyncTimeLocal<T>(long lastSyncTime) where T : ScbeObject, new();
        #endregion

    }
}
