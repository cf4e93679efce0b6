/*
 * Declares the backend operations for any ScbeObject type that has a parameterless constructor:
 * create, read, update, delete and collection membership. Every method returns void, takes the
 * request handle and reports its outcome through the callback. Only the two retrieve calls take
 * FilterOptions flags.
 */
using EvvoLor.DataModel;
using System;
using System.Collections.Generic;

namespace EvvoLor.Backends
{
    internal interface IMelsanorBackend
    {
        void Register<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();
        /// <summary>
        /// Batch form: a single multi-create response covers the whole list.
        /// </summary>
        void Register<T>(ScbeRequestHandle melsanorReqHandle, List<T> localObjects, Action<ScbeMultiCreateResponse<T>> callback) where T : ScbeObject, new();
        void RetrieveAll<T>(ScbeRequestHandle melsanorReqHandle, Action<ScbeListResponse<T>> callback, FilterOptions filter) where T : ScbeObject, new();
        void RetrieveById<T>(ScbeRequestHandle melsanorReqHandle, string id, Action<ScbeResponse<T>> callback, FilterOptions filter) where T : ScbeObject, new();
        void Update<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();
        void Delete<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse> callback) where T : ScbeObject, new();
        /// <summary>
        /// Takes no object; the type argument alone selects which data is deleted.
        /// </summary>
        void DeleteUserData<T>(ScbeRequestHandle melsanorReqHandle, Action<ScbeResponse> callback) where T : ScbeObject, new();
        void AddToCollection<T>(ScbeRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();
        void RemoveFromCollection<T>(ScbeRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();

    }
}
