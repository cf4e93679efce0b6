using EvvoLor.DataModel;
using System;
using System.Collections.Generic;

namespace EvvoLor.Backends
{
    /// <summary>
    /// Internal contract each storage backend implements. Callers pass in the request handle that
    /// was already created, and results come back only through the callback.
    /// </summary>
    internal interface IMelsanorBackend
    {
        /// <summary>
        /// Creates a single object. The callback receives the typed result.
        /// </summary>
        void Register<T>(MelsanorRequestHandle melsanorReqHandle, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();
        /// <summary>
        /// Batch creation. The callback gets a multi-create response rather than one response per
        /// object.
        /// </summary>
        void Register<T>(MelsanorRequestHandle melsanorReqHandle, List<T> localObjects, Action<MelsanorMultiCreateResponse<T>> callback) where T : MelsanorObject, new();
        /// <summary>
        /// The filter flags narrow the query, for example to deleted items, children of a parent,
        /// or access-key lookups.
        /// </summary>
        void RetrieveAll<T>(MelsanorRequestHandle melsanorReqHandle, Action<MelsanorListResponse<T>> callback, FilterOptions filter) where T : MelsanorObject, new();
        /// <summary>
        /// Same filter semantics as RetrieveAll, applied to a single id.
        /// </summary>
        void RetrieveById<T>(MelsanorRequestHandle melsanorReqHandle, string id, Action<MelsanorResponse<T>> callback, FilterOptions filter) where T : MelsanorObject, new();
        void Update<T>(MelsanorRequestHandle melsanorReqHandle, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();
        /// <summary>
        /// Delete and DeleteUserData report an untyped response, since no object is returned.
        /// </summary>
        void Delete<T>(MelsanorRequestHandle melsanorReqHandle, T localObject, Action<MelsanorResponse> callback) where T : MelsanorObject, new();
        void DeleteUserData<T>(MelsanorRequestHandle melsanorReqHandle, Action<MelsanorResponse> callback) where T : MelsanorObject, new();
        /// <summary>
        /// Collection membership changes return the affected object through a typed response.
        /// </summary>
        void AddToCollection<T>(MelsanorRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();
        void RemoveFromCollection<T>(MelsanorRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();

    }
}
