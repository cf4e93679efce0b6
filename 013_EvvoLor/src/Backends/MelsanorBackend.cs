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
    abstract class MelsanorBackend : MelsanorResponseDispatcher, IMelsanorBackend
    {
        /// <summary>
        /// Create a new object on the server.
        /// </summary>
        /// <typeparam name="T">Type of object  being created</typeparam>
        /// <param name="localObject">MelsanorObject being created</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void Register<T>(MelsanorRequestHandle melsanorReqHandle, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();

        /// <summary>
        /// Create a new object on the server.
        /// </summary>
        /// <typeparam name="T">Type of object  being created</typeparam>
        /// <param name="localObject">MelsanorObject being created</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void Register<T>(MelsanorRequestHandle melsanorReqHandle, List<T> localObject, Action<MelsanorMultiCreateResponse<T>> callback) where T : MelsanorObject, new();


        /// <summary>
        /// Gets all of the objects of type T from the server.
        /// </summary>
        /// <typeparam name="T">Type of object to retrieve</typeparam>
        /// <param name="callback">Delegate to call upon server response</param>
        /// <param name="filter">Filter option for this query.  Use FilterOptions.Predefined to use manually added parameters.</param>
        ///     Otherwise pass a dynamously built filter list.
        public abstract void RetrieveAll<T>(
            MelsanorRequestHandle melsanorReqHandle,
            Action<MelsanorListResponse<T>> callback,
            FilterOptions filter) where T : MelsanorObject, new();


        /// <summary>
        /// Gets a single object of type T from the server.
        /// </summary>
        /// <typeparam name="T">Type of object to retrieve</typeparam>
        /// <param name="id">ID of requested object</param>
        /// <param name="callback">Delegate to call upon server response</param>
        ///  <param name="filter">Filter option for this query.  Use FilterOptions.Predefined to use manually added parameters.</param>
        ///     Otherwise pass a dynamously built filter list.
        public abstract void RetrieveById<T>(
            MelsanorRequestHandle melsanorReqHandle,
            string id, 
            Action<MelsanorResponse<T>> callback,
            FilterOptions filter) where T : MelsanorObject, new();

        /// <summary>
        /// Requests an update of a server object with the information in a local copy.
        /// </summary>
        /// <typeparam name="T">Type of object being updated</typeparam>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call upon server response</param>

        public abstract void Update<T>(MelsanorRequestHandle melsanorReqHandle, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();

        /// <summary>
        /// Removes the server object corresponding to a local copy.
        /// </summary>
        /// <typeparam name="T">Type of object being deleted</typeparam>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call uponserver response</param>
        public abstract void Delete<T>(MelsanorRequestHandle melsanorReqHandle, T localObject, Action<MelsanorResponse> callback) where T : MelsanorObject, new();

        /// <summary>
        /// Removes any and all objects of the type T parameter from database
        /// </summary>
        /// <typeparam name="T">typeof(class) that we wish to remove</typeparam>
        /// <param name="callback"></param>
        public abstract void DeleteUserData<T>(MelsanorRequestHandle melsanorReqHandle, Action<MelsanorResponse> callback) where T : MelsanorObject, new();

        /// <summary>
        /// Associate a server object with a collection.
        /// </summary>
        /// <typeparam name="T">Type of object being associated</typeparam>
        /// <param name="collection">Collection of objects</param>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void AddToCollection<T>(MelsanorRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();

        /// <summary>
        /// Disassociate a server object from a collection.
        /// </summary>
        /// <typeparam name="T">Type of object being disassociated</typeparam>
        /// <param name="collection">Collection of objects</param>
        /// <param name="localObject">Local copy of object</param>
        /// <param name="callback">Delegate to call upon server response</param>
        public abstract void RemoveFromCollection<T>(MelsanorRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<MelsanorResponse<T>> callback) where T : MelsanorObject, new();
    }
}
