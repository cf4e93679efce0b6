/*
 * Stores ScbeObject business objects in a local database and answers backend requests from it.
 * Subclasses do the row storage through the abstract *DB methods at the end. Each object is saved
 * as a row that holds a few bookkeeping fields plus the whole object serialized to JSON. Reads go
 * through businessObjectCache, keyed by clientId, so a row is deserialized only when no object is
 * cached for it yet. Public operations build a response, do the database work, and always finish
 * by passing the response and callback to ScbeResponseDispatcher. Collection membership is kept as
 * strings of formatted local ids, and per-type member limits are enforced by deleting the
 * lowest-ordered rows.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using SQLiteComponent;
using Ionic.Zlib;
using System.Reflection;
using System.Collections;
using EvvoLor.DataModel;
using EvvoLor.JsonConverter;
using EvvoLor.Dispatch;
namespace EvvoLor.Backends
{
    /// <summary>
    /// Subclasses provide row creation, queries, inserts, updates and deletes; everything above the
    /// abstract members is shared logic built on them.
    /// </summary>
    abstract class LocalStorageBackend : ScbeBackend
    {
        /// <summary>
        /// Maps clientId to a deserialized business object. It is filled on every cache miss in
        /// melsanorDataObjectToBusinessObject and emptied only by ClearCache; Delete and the
        /// member-limit deletes leave entries in place.
        /// </summary>
        protected ObjectCache businessObjectCache;

        /// <summary>
        /// A single static value shared by all backend instances; the setter below keeps it
        /// non-null.
        /// </summary>
        private static string _userId = "";
        public static string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                // Null is stored as an empty string, so the getter never returns null.
                if (value == null)
                {
                    value = "";
                }
                if (_userId != value)
                {
                    _userId = value;
                }
            }
        }
        public LocalStorageBackend()
        {
            businessObjectCache = new ObjectCache();
        }

        /// <summary>
        /// The parameterless factory always picks the shared-database variant.
        /// </summary>
        public static LocalStorageBackend CreateLocalStorageBackend()
        {
            return new LocalStorageBackendSharedDB();
        }

        /// <summary>
        /// Only SHARED selects the shared database; every other enum value produces the
        /// private-database variant.
        /// </summary>
        internal static LocalStorageBackend CreateLocalStorageBackend(LocalStorageDatabaseType dbType)
        {
            if (dbType == LocalStorageDatabaseType.SHARED)
            {
                return new LocalStorageBackendSharedDB();
            }
            return new LocalStorageBackendPrivateDB();
        }

        /// <summary>
        /// Copies the bookkeeping fields from the object to its row and replaces the row's JSON
        /// payload with a fresh serialization. Null strings become empty strings in the row, except
        /// clientId, which is copied as is. The type name comes from T rather than the runtime
        /// type, so a derived instance is stored under T's name. localId is never written here;
        /// only the database side sets it.
        /// </summary>
        protected static void SyncDataObjectWithBusinessObject<T>(IMelsanorDataObject dataObject, T businessObject) where T: ScbeObject, new ()
        {
            dataObject.creatorId = businessObject.creatorId == null ? "" : businessObject.creatorId;
            dataObject.type = EvvoLor.DataModel.ScbeObject.ScbeTypeName(typeof(T));
            dataObject.id = businessObject.id == null ? "" : businessObject.id;
            dataObject.clientId = businessObject.clientId;
            dataObject.deleted = businessObject.deleted;
            dataObject.locallyModified = businessObject.locallyModified;
            dataObject.localCollectionId = businessObject.localCollectionId == null ? "" : businessObject.localCollectionId;
            dataObject.localCollectionIdAdded = businessObject.localCollectionIdAdded == null ? "" : businessObject.localCollectionIdAdded;
            dataObject.localCollectionIdRemoved = businessObject.localCollectionIdRemoved == null ? "" : businessObject.localCollectionIdRemoved;
            dataObject.data = EvvoLor.JsonConverter.ScbeJsonConverter.Serialize(businessObject);
        }

        /// <summary>
        /// This is the reverse of SyncDataObjectWithBusinessObject, but it covers only the fields
        /// the row owns, including localId; all other fields come from the JSON. Empty strings from
        /// the row stay empty here; they are not turned back into null.
        /// </summary>
        private static void SyncBusinessObjectWithDataObject<T>(T businessObject, IMelsanorDataObject dataObject) where T : ScbeObject, new()
        {
            businessObject.localId = dataObject.localId;
            businessObject.clientId = dataObject.clientId;
            businessObject.deleted = dataObject.deleted;
            businessObject.locallyModified = dataObject.locallyModified;
            businessObject.localCollectionId = dataObject.localCollectionId;
            businessObject.localCollectionIdAdded = dataObject.localCollectionIdAdded;
            businessObject.localCollectionIdRemoved = dataObject.localCollectionIdRemoved;
        }

        /// <summary>
        /// A null row gives null. On a cache hit, the cached object is returned and the row's data
        /// is ignored, so changes written to the row by other means stay hidden until ClearCache.
        /// </summary>
        private T melsanorDataObjectToBusinessObject<T>(IMelsanorDataObject dataObject) where T : ScbeObject, new ()
        {
            if (dataObject == null)
            {
                return null;
            }

            T businessObject = businessObjectCache.GetObject<T>(dataObject.clientId);
            if (businessObject == null)
            {
                businessObject = new T();
                // The JSON gives the object's content. The next line then overlays the local-only
                // fields, which are held in row columns rather than in the JSON.
                businessObject = ScbeJsonConverter.Deserialize<T>(dataObject.data);
                SyncBusinessObjectWithDataObject(businessObject, dataObject);
                // Later reads of the same clientId return this same cached object instead of
                // deserializing again.
                businessObjectCache.Add(dataObject.clientId, businessObject);
            }

            return businessObject;
        }

        /// <summary>
        /// Keeps the input order and produces one entry per row. An empty row list gives an empty
        /// result.
        /// </summary>
        private List<T> melsanorDataObjectsToBusinessObjects<T>(List<IMelsanorDataObject> dataObjects)
            where T : ScbeObject, new ()
        {
            var localObjects = new List<T>();
            foreach (var obj in dataObjects)
            {
                T businessObject = melsanorDataObjectToBusinessObject<T>(obj);
                localObjects.Add(businessObject);
            }
            return localObjects;
        }

        /// <summary>
        /// Register object with local database.
        /// Set the field localId with an integer id
        /// Set the clientId field with a unique string
        /// </summary>
        public override void Register<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse<T>> callback)
        {
            // The response starts as Completed; InsertOneDB may change it to Error, and that
            // decides below whether Data is filled.
            var response = new ScbeResponse<T>();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;

            // A positive localId means the object already has a row, so it is rejected before
            // anything is written.
            if (localObject.localId > 0)
            {
                response.ErrorException = new ArgumentException("Attemping to register already registered object");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }

            var sdo = businessObjectToMelsanorDataObject<T>(localObject);

            InsertOneDB(sdo, response);

            // Member limits are enforced here only for purely local registrations with no web
            // request attached. The margin of 10 delays cleanup: with a limit of 50, counts up to
            // 60 do nothing and 61 triggers trimming back to 50.
            if (ScbeObject.SupportsMemberLimit(typeof(T)))
            {
                if (melsanorReqHandle == null || melsanorReqHandle.WebRequest == null)
                {
                    EnforceMemberLimit<T>(10);
                }
            }

            // The row's localId and clientId are copied back even when the insert reported an
            // error.
            localObject.localId = sdo.localId;
            localObject.clientId = sdo.clientId;

            // Data is filled only on success, but the callback is dispatched in either case.
            if (response.Status == ScbeResponseStatus.Completed)
            {
                response.Data = localObject;
            }

            ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
        }

        /// <summary>
        /// All objects are checked before any row is built, so one registered object rejects the
        /// whole batch and nothing is inserted.
        /// </summary>
        public override void Register<T>(ScbeRequestHandle melsanorReqHandle, List<T> localObjects, Action<ScbeMultiCreateResponse<T>> callback)
        {
            var response = new ScbeMultiCreateResponse<T>();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;

            // The error is dispatched once and the method stops on the first object that is
            // already registered.
            foreach (T localObject in localObjects)
            {
                if (localObject.localId > 0)
                {
                    response.ErrorException = new ArgumentException("Attemping to register already registered object");
                    response.Status = ScbeResponseStatus.Error;
                    ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                    return;
                }
            }

            List<IMelsanorDataObject> sdoList = new List<IMelsanorDataObject>();

            foreach (T localObject in localObjects)
            {
                var sdo = businessObjectToMelsanorDataObject<T>(localObject);
                sdoList.Add(sdo);
            }

            InsertListDB(sdoList, response);

            if (ScbeObject.SupportsMemberLimit(typeof(T)))
            {
                if (melsanorReqHandle == null || melsanorReqHandle.WebRequest == null)
                {
                    EnforceMemberLimit<T>(10);
                }
            }

            // The objects are looked up through businessObjectCache by the row clientId, not taken
            // from localObjects. Each clientId must therefore already be cached; a miss yields
            // null and the next line throws.
            foreach (var sdo in sdoList)
            {
                T localObject = businessObjectCache.GetObject<T>(sdo.clientId);
                localObject.localId = sdo.localId;
                localObject.clientId = sdo.clientId;
            }

            sdoList.Clear();
            sdoList = null;

            if (response.Status == ScbeResponseStatus.Completed)
            {
                response.Data = localObjects;
            }

            ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
        }

        /// <summary>
        /// Rows are loaded, mapped to cached objects, deduplicated, trimmed to the member limit,
        /// and optionally filtered by parent. The dispatched response is always Completed.
        /// </summary>
        public override void RetrieveAll<T>(ScbeRequestHandle melsanorReqHandle, Action<ScbeListResponse<T>> callback, FilterOptions filter)
        {
            String typeName = ScbeObject.ScbeTypeName(typeof(T));

            List<IMelsanorDataObject> dataObjects = RetrieveAllDB(filter, typeName);

            // Doing filtering in memory until we can figure out how to dynamically build the query string on the fly
            // to treat an empty value as a no-op.
            List<T> localObjects = melsanorDataObjectsToBusinessObjects<T>(dataObjects);

            dataObjects.Clear();
            dataObjects = null;

            // Objects that share a clientId collapse to the first one. For example, two rows with
            // clientId "a" leave only the earlier object.
            localObjects = localObjects.GroupBy(x => x.clientId).Select(x => x.First()).ToList();

            if (ScbeObject.SupportsMemberLimit(typeof(T)))
            {
                // This overload deletes rows beyond the limit from the database, so a read can
                // remove stored data. It also resets the list returned by
                // GetDeletedMembersAboveLimit.
                localObjects = EnforceMemberLimit<T>(localObjects);
            }

            // The parent filter compares against static values on MelsanorClient, so those must be
            // set before this flag is used.
            if ((filter & FilterOptions.ChildOfParent) != 0)
            {
                if (ScbeObject.IsAChild(typeof(T)))
                {
                    // Objects that are not IScbeChildObject, or that have a null parent, are
                    // dropped; the rest must match both the parent id and the parent type.
                    localObjects = localObjects.Where(child => ((child is IScbeChildObject) &&
                        (((IScbeChildObject)child).parent != null) &&
                        (((IScbeChildObject)child).parent.id == ScbeClient.parentFilterId) &&
                        (((IScbeChildObject)child).parent.type == ScbeClient.parentFilterType))).ToList<T>();
                }
            }

            ScbeResponseDispatcher.DispatchResponse<T>(new ScbeListResponse<T>()
            {
                RequestHandle = melsanorReqHandle,
                Status = ScbeResponseStatus.Completed,
                Data = localObjects
            }, callback);
        }

        /// <summary>
        /// Only the Deleted bit of filter matters; it is passed to CountDB as a bool, and all other
        /// flags are ignored. Callers that pass 0 get the count with that bit off.
        /// </summary>
        public int Count<T>(FilterOptions filter)
        {
            String typeName = ScbeObject.ScbeTypeName(typeof(T));

            return CountDB((filter & FilterOptions.Deleted) != 0, typeName);
        }

        internal bool HasRemoteObjects<T>()
        {
            String typeName = ScbeObject.ScbeTypeName(typeof(T));

            return HasRemoteObjectsDB(typeName);
        }

        /// <summary>
        /// Locally modified rows come back as cached business objects, so callers share the
        /// instances other reads return. No member limit or deduplication is applied.
        /// </summary>
        public void RetrieveLocallyModified<T>(ScbeRequestHandle melsanorReqHandle, Action<ScbeListResponse<T>> callback) 
            where T : ScbeObject, new()
        {
            String typeName = ScbeObject.ScbeTypeName(typeof(T));

            List<IMelsanorDataObject> dataObjects = RetrieveLocallyModifiedDB(typeName);

            List<T> localObjects = melsanorDataObjectsToBusinessObjects<T>(dataObjects);

            dataObjects.Clear();
            dataObjects = null;

            ScbeResponseDispatcher.DispatchResponse<T>(new ScbeListResponse<T>()
            {
                RequestHandle = melsanorReqHandle,
                Status = ScbeResponseStatus.Completed,
                Data = localObjects
            }, callback);
        }

        internal int CountLocallyModified<T>() where T : ScbeObject, new()
        {
            String typeName = ScbeObject.ScbeTypeName(typeof(T));

            return CountLocallyModifiedDB(typeName);
        }


        /// <summary>
        /// Accepts the form produced by FormatId. For example, "\"12\" " loses its quotes and
        /// becomes "12 ". Convert.ToInt32 allows the trailing space, giving 12. Anything
        /// non-numeric throws a FormatException.
        /// </summary>
        public Collection RetrieveCollectionByFormatId(string formatId)
        {
            formatId = formatId.Replace("\"", "");
            int localId = Convert.ToInt32(formatId);
            return LocalScbeObject<Collection>(localId);
        }

        /// <summary>
        /// Reads the stored row, not the object's fields. It returns true when the row has pending
        /// additions or removals, and false when the row is missing.
        /// </summary>
        public bool LocalCollectionChanges<T>(T localObject) where T : ScbeObject, new()
        {            
            IMelsanorDataObject member = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

            if (member == null)
                return false;

            if (string.IsNullOrEmpty(member.localCollectionIdAdded) && string.IsNullOrEmpty(member.localCollectionIdRemoved))
                return false;

            return true;
        }

        /// <summary>
        /// Removes every occurrence of formColId from the row's pending-added string, mirrors the
        /// result on the object, and saves it without a response object. For example, "\"3\" \"7\"
        /// " minus "\"3\" " leaves "\"7\" ". Nothing is written if the id is absent.
        /// </summary>
        public void UpdateLocalCollectionAddedId<T>(T localObject, string formColId) where T : ScbeObject, new()
        {
            // Get local database object
            IMelsanorDataObject member = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

            if (member == null)
                return;
            
            if (member.localCollectionIdAdded != null && member.localCollectionIdAdded.Contains(formColId))
            {
                member.localCollectionIdAdded = member.localCollectionIdAdded.Replace(formColId, "");
                localObject.localCollectionIdAdded = member.localCollectionIdAdded;
                UpdateItemDB(null, member);
            }
        }

        /// <summary>
        /// This is the counterpart of UpdateLocalCollectionAddedId for the pending-removed string;
        /// it follows the same rules and saves without a response object.
        /// </summary>
        public void UpdateLocalCollectionRemovedId<T>(T localObject, string formColId) where T : ScbeObject, new()
        {
            // Get local database object
            IMelsanorDataObject member = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

            if (member == null)
                return;

            if (member.localCollectionIdRemoved != null && member.localCollectionIdRemoved.Contains(formColId))
            {
                member.localCollectionIdRemoved = member.localCollectionIdRemoved.Replace(formColId, "");
                localObject.localCollectionIdRemoved = member.localCollectionIdRemoved;
                UpdateItemDB(null, member);
            }
        }

        /// <summary>
        /// A null collection gives null, not an empty list. Members are found by the collection's
        /// formatted id within the given type.
        /// </summary>
        public List<T> RetrieveCollectionMembers<T>(Collection collection)
            where T : ScbeObject, new()
        {
            if (collection == null)
                return null;

            string typeName = ScbeObject.ScbeTypeName(typeof(T));

            List<IMelsanorDataObject> dataObjects = RetrieveCollectionMembersDB(collection.formatId(), typeName);

            List<T> localObjects = melsanorDataObjectsToBusinessObjects<T>(dataObjects);

            dataObjects.Clear();
            dataObjects = null;

            return localObjects;
        }

        /// <summary>
        /// Returns the objects of type T whose rows the database reports as having collection
        /// changes, mapped through the cache.
        /// </summary>
        public List<T> RetrieveMembersWithCollectionChanges<T>() where T : ScbeObject, new()
        {
            string typeName = ScbeObject.ScbeTypeName(typeof(T));

            List<IMelsanorDataObject> dataObjects = RetrieveLocalWithCollectionChangesDB(typeName);

            List<T> localObjects = melsanorDataObjectsToBusinessObjects<T>(dataObjects);

            dataObjects.Clear();
            dataObjects = null;

            return localObjects;
        }

        /// <summary>
        /// Uses the object's own pending fields, not the row. For example, "\"3\" \"7\" ".Split('
        /// ') yields "\"3\"", "\"7\"" and "", and the empty piece is skipped.
        /// </summary>
        public List<Collection> RetrieveCollectionsChangesForMember<T>(T localObject, bool added) where T : ScbeObject, new()
        {
            String collectionIds = added ? localObject.localCollectionIdAdded : localObject.localCollectionIdRemoved;

            List<Collection> collections = new List<Collection>();

            if (!String.IsNullOrEmpty(collectionIds))
            {
                string[] ids = collectionIds.Split(' ');
                foreach (string id in ids)
                {
                    if (id.Trim() != "")
                    {
                        Collection collection = RetrieveCollectionByFormatId(id);
                        if (collection != null && collection.id != null) // A collection with no id means is a collection created offline
                            collections.Add(collection);
                    }
                }
            }

            return collections;
        }

        /// <summary>
        /// Like RetrieveCollectionsChangesForMember, but it reads the full local membership string
        /// and keeps collections even when they have no server id.
        /// </summary>
        public List<Collection> RetrieveCollections<T>(T localObject) where T : ScbeObject, new()
        {
            String collectionIds = localObject.localCollectionId;

            List<Collection> collections = new List<Collection>();

            if (!string.IsNullOrEmpty(collectionIds))
            {
                string[] ids = collectionIds.Split(' ');
                foreach (string id in ids)
                {
                    if (id.Trim() != "")
                    {
                        Collection collection = RetrieveCollectionByFormatId(id);
                        if (collection != null)
                            collections.Add(collection);
                    }
                }
            }
            
            return collections;
        }

        /// <summary>
        /// Looks a row up by server id, limited to the given user, and returns null when none
        /// matches.
        /// </summary>
        internal T RetrieveObjectByScbeIdWithUserId<T>(string id, string userId, FilterOptions filter = 0) where T : ScbeObject, new()
        {
            IMelsanorDataObject dataObject = RetrieveDataObjectByMelsanorIdDB<T>(filter, id, userId);
            // Get the business object with that server id

            return melsanorDataObjectToBusinessObject<T>(dataObject);
        }

        /// <summary>
        /// When no row matches, only ErrorException is set; Status is not assigned in that branch
        /// and Data stays null.
        /// </summary>
        public override void RetrieveById<T>(ScbeRequestHandle melsanorReqHandle, string id, Action<ScbeResponse<T>> callback, FilterOptions filter = 0)
        {
            IMelsanorDataObject dataObject = RetrieveDataObjectByMelsanorIdDB<T>(filter, id);

            // Get the business object with that server id
            T businessObject = melsanorDataObjectToBusinessObject<T>(dataObject);

            var melsanorResponse = new ScbeResponse<T>();
            melsanorResponse.RequestHandle = melsanorReqHandle;
            melsanorResponse.Data = businessObject;
            if (businessObject == null)
            {
                melsanorResponse.ErrorException = new MelsanorResultNotFoundException("Cached Object not found");
            }
            else
            {
                melsanorResponse.Status = ScbeResponseStatus.Completed;
            }
            ScbeResponseDispatcher.DispatchResponse<T>(melsanorResponse, callback);
        }

        /// <summary>
        /// Returns null when no row has this localId; otherwise the object comes from the cache
        /// when present.
        /// </summary>
        public T LocalScbeObject<T>(int id) where T: ScbeObject, new()
        {
            IMelsanorDataObject dataObject = RetrieveDataObjectByLocalIdDB<T>(id);

            return melsanorDataObjectToBusinessObject<T>(dataObject);
        }

        internal T LocalScbeObject<T>(string clientId) where T : ScbeObject, new()
        {
            // An empty or null clientId returns null without querying the database.
            if (string.IsNullOrEmpty(clientId))
            {
                return null;
            }

            IMelsanorDataObject dataObject = RetrieveDataObjectByClientIdDB<T>(clientId);
            return melsanorDataObjectToBusinessObject<T>(dataObject);
        }

        /// <summary>
        /// The object must already have a row found by localId. The row is overwritten from the
        /// object. Unlike Register, Data is set even if UpdateItemDB reports an error.
        /// </summary>
        public override void Update<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse<T>> callback = null)
        {
            var response = new ScbeResponse<T>();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;
            IMelsanorDataObject sdo = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

            if (sdo == null)
            {
                response.ErrorException = new ArgumentException("Trying to update an object that has not been registered");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }

            // Sync IMelsanorDataObject with the business object
            SyncDataObjectWithBusinessObject<T>(sdo, localObject);
            //Do actual update in local database
            UpdateItemDB(response, sdo);

            response.Data = localObject;

            ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
        }

        /// <summary>
        /// Lookup and sync run per object in a single pass. If a later object has no row, the
        /// earlier rows have already been changed in memory, but UpdateListDB is never called, so
        /// nothing is saved.
        /// </summary>
        public void Update<T>(ScbeRequestHandle melsanorReqHandle, List<T> localObjects, Action<ScbeMultiCreateResponse<T>> callback = null) where T : ScbeObject, new()
        {
            var response = new ScbeMultiCreateResponse<T>();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;
            List<IMelsanorDataObject> sdoList = new List<IMelsanorDataObject>();
            foreach (T localObject in localObjects)
            {
                IMelsanorDataObject sdo = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

                if (sdo == null)
                {
                    response.ErrorException = new ArgumentException("Trying to update an object that has not been registered");
                    response.Status = ScbeResponseStatus.Error;
                    ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                    return;
                }

                // Sync IMelsanorDataObject with the business object
                SyncDataObjectWithBusinessObject<T>(sdo, localObject);
                sdoList.Add(sdo);
            }
            //Do actual update in local database
            UpdateListDB(sdoList, response);

            sdoList.Clear();
            sdoList = null;

            if (response.Status == ScbeResponseStatus.Completed)
            {
                response.Data = localObjects;
            }

            ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
        }

        /// <summary>
        /// Removes the row itself; the object's entry in businessObjectCache is not removed.
        /// </summary>
        public override void Delete<T>(ScbeRequestHandle melsanorReqHandle, T localObject, Action<ScbeResponse> callback)
        {
            var response = new ScbeResponse();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;

            IMelsanorDataObject sdo = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

            if (sdo == null)
            {
                response.ErrorException = new ArgumentException("Trying to delete an object that has not been registered");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse(response, callback);
                return;
            }

            DeleteItemDB(response, sdo);

            ScbeResponseDispatcher.DispatchResponse(response, callback);
        }


        /// <summary>
        /// Passes only the type name; which rows count as user data is decided by DeleteUserDataDB.
        /// </summary>
        public override void DeleteUserData<T>(ScbeRequestHandle melsanorReqHandle, Action<ScbeResponse> callback)
        {
            var response = new ScbeResponse();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;

            String typeName = ScbeObject.ScbeTypeName(typeof(T));
            DeleteUserDataDB(typeName, response);

            ScbeResponseDispatcher.DispatchResponse(response, callback);
        }

        /// <summary>
        /// Used where no trimmed list is needed. When the count goes over limit plus margin, it
        /// calls RetrieveAll with an empty callback only to make it run the list overload. For
        /// example, with a limit of 100 and a margin of 10, a count of 111 triggers it.
        /// </summary>
        internal void EnforceMemberLimit<T>(int deleteMargin = 0) where T : ScbeObject, new()
        {
            int limit = ScbeObject.GetMemberLimit(typeof(T));

            int count = Count<T>(0);

            if (count > limit + deleteMargin)
            {
                RetrieveAll<T>(null, response =>
                {
                }, FilterOptions.None);
            }
        }

        /// <summary>
        /// This function takes dataObjects and sorts them by order column
        /// The descending part of the sort is it deletes objects beyond the member limit from
        /// the database and the returned list and globally available via GetDeletedMembersAboveLimit
        /// </summary>
        internal List<T> EnforceMemberLimit<T>(List<T> dataObjects) where T : ScbeObject, new()
        {
            int limit = ScbeObject.GetMemberLimit(typeof(T));

            int count = Count<T>(0);

            // Cleared on every call, so the deleted list always describes only the most recent
            // enforcement.
            deletedMembersAboveLimit = null;
            if (count > 0)
            {
                PropertyInfo prop = ScbeObject.GetMemberLimitOrderProperty(typeof(T));
                var sorted = dataObjects.OrderByDescending(y => (long)prop.GetValue(y, null));

                if (count > limit)
                {
                    IEnumerable<T> deleteObjects = sorted.Skip<T>(limit);
                    deletedMembersAboveLimit = deleteObjects.ToList<T>();
                    DeleteMembersAboveLimit(deleteObjects);

                    return sorted.Take<T>(limit).ToList<T>();
                }
                return sorted.ToList<T>();
            }

            return dataObjects;
        }

        /// <summary>
        /// Use with caution, this is a global that is used because we do not know what actual type
        /// it is at compile time.  So it needs to be temporarily cached in the Enforce Member Limit function.
        /// You can retrieve this list with GetDeletedMembersAboveLimit
        /// </summary>
        private object deletedMembersAboveLimit;
        public List<T> GetDeletedMembersAboveLimit<T>()
        {
            // Returns null when T differs from the type last enforced, because the as cast fails.
            return deletedMembersAboveLimit as List<T>;
        }

        /// <summary>
        /// Does the actual delete of member objects above the member limit.
        /// </summary>
        internal void DeleteMembersAboveLimit<T>(IEnumerable<T> deleteObjects)
            where T : ScbeObject, new()
        {
            foreach (T obj in deleteObjects)
            {
                IMelsanorDataObject sdo = RetrieveDataObjectByLocalIdDB<T>(obj.localId);

                if (sdo != null)
                    DeleteItemDB(null, sdo);
            }
        }

        /// <summary>
        /// A null input gives just the formatted id, and an id already present leaves the string
        /// unchanged. For example, "\"3\" " with 7 becomes "\"3\" \"7\" ".
        /// </summary>
        private String AppendCollectionId(String originalIds, int idToAdd)
        {
            string newIds = string.Empty;

            string formattedId = FormatId(idToAdd);

            if (originalIds == null)
                newIds = formattedId;
            else if (!originalIds.Contains(formattedId))
                newIds = originalIds + formattedId;
            else
                newIds = originalIds;
            
            return newIds;
        }

        /// <summary>
        /// Removes every occurrence of the formatted id. A null or non-matching input is returned
        /// unchanged, so null stays null.
        /// </summary>
        private String RemoveCollectionId(String originalIds, int idToRemove)
        {
            string newIds = string.Empty;
            string formattedId = FormatId(idToRemove);

            if (originalIds != null && originalIds.Contains(formattedId))
                return originalIds.Replace(formattedId, "");

            return originalIds;
        }

        /// <summary>
        /// Both the collection and the object must already have rows. A duplicate is judged from
        /// the object's localCollectionId, while the edits below apply to the row's strings and are
        /// mirrored onto the object, with an empty string becoming null.
        /// </summary>
        public override void AddToCollection<T>(ScbeRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<ScbeResponse<T>> callback)
        {
            var response = new ScbeResponse<T>();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;

            IMelsanorDataObject sdoc = RetrieveDataObjectByLocalIdDB<Collection>(collection.localId);
            IMelsanorDataObject sdo = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

            if (sdoc == null)
            {
                response.ErrorException = new ArgumentException("Trying to add to Collection that has not been registered");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }

            if (sdo == null)
            {
                response.ErrorException = new ArgumentException("Trying to add an object to Collection that has not been registered");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }

            // Check for duplicate local collection add
            if (localObject.localCollectionId != null && localObject.localCollectionId.Contains(collection.formatId()))
            {
                response.ErrorException = new ArgumentException("Attemping to add an object to Collection that already contains this object");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }

            sdo.localCollectionId = AppendCollectionId(sdo.localCollectionId, collection.localId);
            localObject.localCollectionId = String.IsNullOrEmpty(sdo.localCollectionId) ? null : sdo.localCollectionId;
            
            // Server membership comes from the object's collectionId list. Adding back a
            // collection the object already belongs to on the server records no pending addition.
            if (localObject.collectionId == null ||
                (localObject.collectionId != null && !localObject.collectionId.Contains(collection.id)))
            {
                // Only add formatted ID if object was not a member of this collection on the server
                sdo.localCollectionIdAdded = AppendCollectionId(sdo.localCollectionIdAdded, collection.localId);
                localObject.localCollectionIdAdded = String.IsNullOrEmpty(sdo.localCollectionIdAdded) ? null : sdo.localCollectionIdAdded;
            }

            // Any earlier offline removal of this collection is cancelled. For example, an object
            // in server collection "S1" (local id 4) that had "\"4\" " in its removed string ends
            // up with no removed entry, and its added string stays as it was.
            sdo.localCollectionIdRemoved = RemoveCollectionId(sdo.localCollectionIdRemoved, collection.localId);
            localObject.localCollectionIdRemoved = String.IsNullOrEmpty(sdo.localCollectionIdRemoved) ? null : sdo.localCollectionIdRemoved;

            UpdateItemDB(response, sdo);

            response.Data = localObject;

            ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
        }

        /// <summary>
        /// This is the mirror of AddToCollection. It requires both rows and requires that the
        /// object's local membership string already holds this collection's formatted id.
        /// </summary>
        public override void RemoveFromCollection<T>(ScbeRequestHandle melsanorReqHandle, Collection collection, T localObject, Action<ScbeResponse<T>> callback)
        {
            var response = new ScbeResponse<T>();
            response.RequestHandle = melsanorReqHandle;
            response.Status = ScbeResponseStatus.Completed;

            IMelsanorDataObject sdoc = RetrieveDataObjectByLocalIdDB<Collection>(collection.localId);
            IMelsanorDataObject sdo = RetrieveDataObjectByLocalIdDB<T>(localObject.localId);

            if (sdoc == null)
            {
                response.ErrorException = new ArgumentException("Trying to remove from Collection that has not been registered");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }

            if (sdo == null)
            {
                response.ErrorException = new ArgumentException("Trying to remove an object from Collection that has not been registered");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }

            if (localObject.localCollectionId == null || (localObject.localCollectionId != null && !localObject.localCollectionId.Contains(collection.formatId())))
            {
                response.ErrorException = new ArgumentException("Attemping to remove an object from Collection that does not contain this object");
                response.Status = ScbeResponseStatus.Error;
                ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
                return;
            }
            
            sdo.localCollectionId = RemoveCollectionId(sdo.localCollectionId, collection.localId);
            localObject.localCollectionId = String.IsNullOrEmpty(sdo.localCollectionId) ? null : sdo.localCollectionId;
            
            // Removing an addition that was still pending means the server never hears about it.
            // For example, adding and then removing collection 4 offline leaves both pending
            // strings without "\"4\" ".
            sdo.localCollectionIdAdded = RemoveCollectionId(sdo.localCollectionIdAdded, collection.localId);
            localObject.localCollectionIdAdded = String.IsNullOrEmpty(sdo.localCollectionIdAdded) ? null : sdo.localCollectionIdAdded;

            // A removal is recorded only if the server lists the object in this collection,
            // because otherwise there is nothing on the server to undo.
            if (localObject.collectionId != null && localObject.collectionId.Contains(collection.id))
            {
                // Only remove formatted ID if object was a member of this collection on the server
                sdo.localCollectionIdRemoved = AppendCollectionId(sdo.localCollectionIdRemoved, collection.localId);
                localObject.localCollectionIdRemoved = String.IsNullOrEmpty(sdo.localCollectionIdRemoved) ? null : sdo.localCollectionIdRemoved;
            }

            UpdateItemDB(response, sdo);

            response.Data = localObject;

            ScbeResponseDispatcher.DispatchResponse<T>(response, callback);
        }

        /// <summary>
        /// For example, 12 becomes "\"12\" ". The quotes keep substring checks exact, since "\"1\"
        /// " does not occur inside "\"11\" ". The trailing space is what Split(' ') separates on.
        /// </summary>
        internal static String FormatId(int id)
        {
            return String.Format("\"{0}\" ", id);
        }

        /// <summary>
        /// Handles removing local objectIds from Serverside objects while still maintaining local object Ids
        /// </summary>
        public bool UpdateLocalCollectionId<T>(T member)
            where T : ScbeObject, new()
        {
            // Returns early only when the local string is empty and the server list is also null
            // or empty.
            if (string.IsNullOrEmpty(member.localCollectionId))
            {
                if (member.collectionId == null || member.collectionId.Count == 0)
                {
                    // Nothing to update
                    return false;
                }
            }

            String newLocalCollectionId = "";

            if (member.collectionId != null)
            {
                foreach (String collectionId in member.collectionId)
                {
                    IMelsanorDataObject localCollection = RetrieveDataObjectByMelsanorIdDB<Collection>(0, collectionId);

                    // Server collection ids with no local Collection row are dropped from the
                    // rebuilt string.
                    if (localCollection != null)
                    {
                        if (member.localCollectionIdRemoved == null || !member.localCollectionIdRemoved.Contains(FormatId(localCollection.localId)))
                        {
                            newLocalCollectionId = AppendCollectionId(newLocalCollectionId, localCollection.localId);
                        }
                    }
                }
            }

            // The whole pending-added string is appended as one block unless that exact block
            // already appears in the rebuilt string.
            if (member.localCollectionIdAdded != null && !newLocalCollectionId.Contains(member.localCollectionIdAdded))
            {
                newLocalCollectionId += member.localCollectionIdAdded;
            }

            if (newLocalCollectionId != member.localCollectionId)
            {
                member.localCollectionId = newLocalCollectionId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads every row of the type with no filter flags, rebuilds each object's local
        /// membership, and saves only the changed objects in one list update with no callback. When
        /// nothing changed, Update still runs with an empty list.
        /// </summary>
        public void SyncServerCollectionInfoToDevice<T>()
            where T: ScbeObject, new()
        {
            String typeName = ScbeObject.ScbeTypeName(typeof(T));

            List<IMelsanorDataObject> dataObjects = RetrieveAllDB(0, typeName);

            List<T> localObjects = melsanorDataObjectsToBusinessObjects<T>(dataObjects);

            dataObjects.Clear();
            dataObjects = null;

            List<T> objectsToUpdate = new List<T>();

            foreach (T member in localObjects)
            {
                if (UpdateLocalCollectionId<T>(member))
                    objectsToUpdate.Add(member);
            }

            Update<T>(null, objectsToUpdate, null);

            objectsToUpdate.Clear();
            objectsToUpdate = null;
        }

        /// <summary>
        /// After clearing, the next read of any row deserializes a new object, so objects handed
        /// out earlier are no longer shared with later reads.
        /// </summary>
        internal void ClearCache()
        {
            businessObjectCache.Clear();
        }

        /// <summary>
        /// Builds a new row for an object; Register inserts the result and then reads localId and
        /// clientId back from it.
        /// </summary>
        abstract protected IMelsanorDataObject businessObjectToMelsanorDataObject<T>(T businessObject) where T : ScbeObject, new();
        /// <summary>
        /// The response may be null; shown callers pass null when there is no caller to report an
        /// error to.
        /// </summary>
        abstract protected void UpdateItemDB(ScbeResponse response, IMelsanorDataObject sdo = null);
        abstract protected void UpdateListDB(List<IMelsanorDataObject> dataObjects, ScbeResponse response);
        abstract protected void DeleteItemDB(ScbeResponse response, IMelsanorDataObject sdo = null);

        abstract protected IMelsanorDataObject RetrieveDataObjectByMelsanorIdDB<T>(FilterOptions filter, String id, String userId = null) where T : ScbeObject, new();
        abstract protected IMelsanorDataObject RetrieveDataObjectByClientIdDB<T>(String clientId) where T : ScbeObject, new();
        abstract protected IMelsanorDataObject RetrieveDataObjectByLocalIdDB<T>(int localid) where T : ScbeObject, new();        

        /// <summary>
        /// Register copies localId and clientId from the row after this call returns.
        /// </summary>
        abstract protected void InsertOneDB(IMelsanorDataObject dataObject, ScbeResponse response);
        abstract protected void InsertListDB(List<IMelsanorDataObject> dataObjects, ScbeResponse response);
        /// <summary>
        /// Receives the caller's filter flags unchanged; RetrieveAll also applies deduplication,
        /// member limits and parent filtering in memory afterwards.
        /// </summary>
        abstract protected List<IMelsanorDataObject> RetrieveAllDB(FilterOptions filter, String typeName);

        /// <summary>
        /// The bool comes from the Deleted flag in Count.
        /// </summary>
        abstract protected int CountDB(bool filterdeleted, string typeName);
        abstract protected bool HasRemoteObjectsDB(string typeName);
        abstract protected List<IMelsanorDataObject> RetrieveLocallyModifiedDB(string typeName);

        /// <summary>
        /// formatId is the quoted form produced by the collection's formatId().
        /// </summary>
        abstract protected List<IMelsanorDataObject> RetrieveCollectionMembersDB(String formatId, String typeName);
        abstract protected List<IMelsanorDataObject> RetrieveLocalWithCollectionChangesDB(String typeName);
        abstract protected void DeleteUserDataDB(string typeName, ScbeResponse response);
        abstract protected int CountLocallyModifiedDB(string typeName);
        abstract internal long RetrieveLastSyncTime<T>(String userId);
        abstract internal void UpdateLastSyncTime<T>(String userId, long lastSyncTime);
        abstract internal void SQLExecute(String execSQL);
    
    }
}
