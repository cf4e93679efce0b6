using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLor.Dispatch;
using EvvoLor.DataModel;

namespace EvvoLor.Backends
{
    /// <summary>
    /// Main mechanism for the Melsanor Framework to read and write to a server
    /// </summary>
    abstract class ScbeBackend : ScbeResponseDispatcher, IMelsanorBackend
    {
        /// <summary>
        /// Create a new object on the server.
        /// </summary>
        /// <typeparam name="T">Type of object  being created</typeparam>
        /// <param name="localObject">MelsanorObject being created</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void Register<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();

        /// <summary>
        /// Create a new object on the server.
        /// </summary>
        /// <typeparam name="T">Type of object  being created</typeparam>
        /// <param name="localObject">MelsanorObject being created</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void Register<T>(ScbeRequestHandle melsanorReqHandle, List<T> localObject, Action<ScbeMultiCreateResponse<T>> callback) where T : ScbeObject, new();


        /// <summary>
        /// Gets all of the objects of type T from the server.
        /// </summary>
        /// <typeparam name="T">Type of object to retrieve</typeparam>
        /// <param name="callback">Delegate to call upon server response</param>
        /// <param name="filter">Filter option for this query.  Use FilterOptions.Predefined to use manually added parameters.</param>
        ///     Otherwise pass a dynamously built filter list.
        public abstract void RetrieveAll<T>(
            ScbeRequestHandle melsanorReqHandle,
            Action<ScbeListResponse<T>> callback,
            FilterOptions filter) where T : ScbeObject, new();


        /// <summary>
        /// Gets a single object of type T from the server.
        /// </summary>
        /// <typeparam name="T">Type of object to retrieve</typeparam>
        /// <param name="id">ID of requested object</param>
        /// <param name="callback">Delegate to call upon server response</param>
        ///  <param name="filter">Filter option for this query.  Use FilterOptions.Predefined to use manually added parameters.</param>
        ///     Otherwise pass a dynamously built filter list.
        public abstract void RetrieveById<T>(
            ScbeRequestHandle melsanorReqHandle,
            string id, 
            Action<ScbeResponse<T>> callback,
            FilterOptions filter) where T : ScbeObject, new();

        /// <summary>
        /// Requests an update of a server object with the information in a local copy.
        /// </summary>
        /// <typeparam name="T">Type of object being updated</typeparam>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call upon server response</param>

        public abstract void Update<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();

        /// <summary>
        /// Removes the server object corresponding to a local copy.
        /// </summary>
        /// <typeparam name="T">Type of object being deleted</typeparam>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call uponserver response</param>
        public abstract void Delete<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse> callback) where T : ScbeObject, new();

        /// <summary>
        /// Removes any and all objects of the type T parameter from database
        /// </summary>
        /// <typeparam name="T">typeof(class) that we wish to remove</typeparam>
        /// <param name="callback"></param>
        public abstract void DeleteUserData<T>(ScbeRequestHandle melsanorReqHandle, Action<ScbeResponse> callback) where T : ScbeObject, new();

        /// <summary>
        /// Associate a server object with a collection.
        /// </summary>
        /// <typeparam name="T">Type of object being associated</typeparam>
        /// <param name="collection">Collection of objects</param>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void AddToCollection<T>(ScbeRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();

        /// <summary>
        /// Disassociate a server object from a collection.
        /// </summary>
        /// <typeparam name="T">Type of object being disassociated</typeparam>
        /// <param name="collection">Collection of objects</param>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void RemoveFromCollection<T>(ScbeRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<ScbeResponse<T>> callback) where T : ScbeObject, new();
    }
}
