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
        AutomaticScope = LocalScope | RemoteScope
    }

    /// <summary>
    /// Public entry point for apps. Most operations are asynchronous and return a
    /// MelsanorRequestHandle, report through the callback, and default to AutomaticScope. The
    /// collection queries and local operations return their results directly.
    /// </summary>
    public interface IMelsanorClient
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
        MelsanorRequestHandle Delete<T>(T localObject, Action<MelsanorResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Delete all data for user
        MelsanorRequestHandle DeleteUserData<T>(Action<MelsanorResponse> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Register list of local objects (create in EvvoLor and at local if enabled)
        MelsanorRequestHandle Register<T>(List<T> localObjects, Action<MelsanorMultiCreateResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Register local object (create in EvvoLor and at local if enabled)
        MelsanorRequestHandle Register<T>(T localObject, Action<MelsanorResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Retrieve all instances of type T
        MelsanorRequestHandle RetrieveAll<T>(Action<MelsanorListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Retrieve instance of MelsanorObject of type T
        MelsanorRequestHandle RetrieveById<T>(string id, Action<MelsanorResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Update local and remote version of object
        MelsanorRequestHandle Update<T>(T localObject, Action<MelsanorResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();
        #endregion

        #region Collection Operations
        // Add a MelsanorObject to a given collection
        MelsanorRequestHandle AddToCollection<T>(Collection collection, T localObject, Action<MelsanorResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Remove a MelsanorObject from a given collection
        MelsanorRequestHandle RemoveFromCollection<T>(Collection collection, T localObject, Action<MelsanorResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Retrieve local collections members
        List<T> RetrieveCollectionMembers<T>(Collection collection) where T : MelsanorObject, new();

        // Retrieve local collections for object
        List<Collection> RetrieveCollections<T>(T localObject) where T : MelsanorObject, new();
        #endregion

        #region Synchronization
        // Synchronize local objects with backend server.
        MelsanorRequestHandle Synchronize<T>(Action<MelsanorSynchronizeResponse<T>> callback) where T : MelsanorObject, new();
        #endregion

        #region Advanced Use Cases
        // Retrieve all instances of type T with a given parent type and parent ID
        MelsanorRequestHandle RetrieveChildren<T>(string parentType, string parentId, Action<MelsanorListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Retrieve collection
        MelsanorRequestHandle RetrieveCollectionMembersUsingAccessKey<T>(string accessKeyId, Action<MelsanorListResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Retrieve using access key
        MelsanorRequestHandle RetrieveUsingAccessKey<T>(string accessKeyId, Action<MelsanorResponse<T>> callback, OperationScope scope = OperationScope.AutomaticScope) where T : MelsanorObject, new();

        // Retrieves all instances of type T created by anyone with the creator_ignore field turned off.
        MelsanorRequestHandle RetrieveShared<T>(Action<MelsanorListResponse<T>> callback) where T : MelsanorObject, new();
        #endregion

        #region Notifications
        // Request to receive Notifications
        MelsanorRequestHandle RequestNotifications(string appChannelName, string emailAddress, string language, string phone, Action<MelsanorNotificationResponse> callback);
        #endregion

        #region Local Operations
        // Return count of objects of given type
        int Count<T>() where T : MelsanorObject, new();

        // Local only version of RetrieveByID
        T LocalMelsanorObject<T>(int localId) where T : MelsanorObject, new();

        // Local only version of LastSyncTime, requires synchronization to be active to decorate
        long RetrieveLastSyncTime<T>() where T : MelsanorObject, new();

        // Update the last sync time
        void UpdateLastSyncTimeLocal<T>(long lastSyncTime) where T : MelsanorObject, new();
        #endregion

    }
}
