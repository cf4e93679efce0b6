using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLor.DataContext;
using EvvoLor.DataModel;
using SQLiteComponent;

namespace EvvoLor.Backends
{
    /// <summary>
    /// Local store in the application's LINQ to SQL database (melsanor.sdf), migrated to the
    /// current schema when opened. Rows belong to the current UserId; rows without a creator
    /// (made without a user or migrated from before creators) belong to every user.
    /// </summary>
    class LocalStorageBackendSharedDB : LocalStorageBackend
    {
        private readonly MelsanorDataContext context;

        public LocalStorageBackendSharedDB()
        {
            if (DataMigrationFactory.IsMigrationNeeded())
            {
                DataMigrationFactory.StartMigrations();
            }
            context = new MelsanorDataContext();
            context.Initialize();
        }

        protected LocalStorageBackendSharedDB(string connectionString)
        {
            context = new MelsanorDataContext(connectionString);
            context.Initialize();
        }

        /// <summary>
        /// Rows of a type visible under the filter: of the current user unless IgnoreCreatorId,
        /// of other users with ExcludeCreatorId, without deleted ones with Deleted.
        /// </summary>
        private IEnumerable<LinqDataObject> Rows(string typeName, FilterOptions filter = FilterOptions.None, string userId = null)
        {
            userId = userId ?? UserId;
            var rows = context.DataObjects.Where(o => o.type == typeName);
            if ((filter & FilterOptions.ExcludeCreatorId) != 0)
            {
                rows = rows.Where(o => o.creatorId != userId);
            }
            else if ((filter & FilterOptions.IgnoreCreatorId) == 0)
            {
                rows = rows.Where(o => o.creatorId == userId || o.creatorId == "");
            }
            if ((filter & FilterOptions.Deleted) != 0)
            {
                rows = rows.Where(o => !o.deleted);
            }
            return rows;
        }

        private static List<IMelsanorDataObject> List(IEnumerable<LinqDataObject> rows)
        {
            return rows.Cast<IMelsanorDataObject>().ToList();
        }

        /// <summary>
        /// Writes the pending changes; a failure is reported in the response when one is given.
        /// </summary>
        private void Submit(ScbeResponse response)
        {
            try
            {
                context.SubmitChanges();
            }
            catch (Exception thrown)
            {
                if (response != null)
                {
                    response.Status = ScbeResponseStatus.Error;
                    response.ErrorException = thrown;
                    response.ErrorMessage = thrown.Message;
                }
            }
        }

        /// <summary>
        /// The new row also caches the business object under its clientId. An object without
        /// creator becomes the current user's.
        /// </summary>
        protected override IMelsanorDataObject businessObjectToMelsanorDataObject<T>(T businessObject)
        {
            if (string.IsNullOrEmpty(businessObject.creatorId) && UserId != "")
            {
                businessObject.creatorId = UserId;
            }
            var dataObject = new LinqDataObject();
            SyncDataObjectWithBusinessObject<T>(dataObject, businessObject);
            businessObjectCache.Add(businessObject.clientId, businessObject);
            return dataObject;
        }

        protected override void UpdateItemDB(ScbeResponse response, IMelsanorDataObject sdo = null)
        {
            Submit(response);
        }

        protected override void UpdateListDB(List<IMelsanorDataObject> dataObjects, ScbeResponse response)
        {
            Submit(response);
        }

        protected override void DeleteItemDB(ScbeResponse response, IMelsanorDataObject sdo = null)
        {
            context.DataObjects.DeleteOnSubmit((LinqDataObject)sdo);
            Submit(response);
        }

        protected override IMelsanorDataObject RetrieveDataObjectByMelsanorIdDB<T>(FilterOptions filter, string id, string userId = null)
        {
            return Rows(ScbeObject.ScbeTypeName(typeof(T)), filter, userId).FirstOrDefault(o => o.id == id);
        }

        protected override IMelsanorDataObject RetrieveDataObjectByClientIdDB<T>(string clientId)
        {
            return Rows(ScbeObject.ScbeTypeName(typeof(T))).FirstOrDefault(o => o.clientId == clientId);
        }

        protected override IMelsanorDataObject RetrieveDataObjectByLocalIdDB<T>(int localid)
        {
            return Rows(ScbeObject.ScbeTypeName(typeof(T))).FirstOrDefault(o => o.localId == localid);
        }

        protected override void InsertOneDB(IMelsanorDataObject dataObject, ScbeResponse response)
        {
            context.DataObjects.InsertOnSubmit((LinqDataObject)dataObject);
            Submit(response);
        }

        protected override void InsertListDB(List<IMelsanorDataObject> dataObjects, ScbeResponse response)
        {
            foreach (var dataObject in dataObjects)
            {
                context.DataObjects.InsertOnSubmit((LinqDataObject)dataObject);
            }
            Submit(response);
        }

        protected override List<IMelsanorDataObject> RetrieveAllDB(FilterOptions filter, string typeName)
        {
            return List(Rows(typeName, filter));
        }

        protected override int CountDB(bool filterdeleted, string typeName)
        {
            return Rows(typeName, filterdeleted ? FilterOptions.Deleted : FilterOptions.None).Count();
        }

        protected override bool HasRemoteObjectsDB(string typeName)
        {
            return Rows(typeName).Any();
        }

        protected override List<IMelsanorDataObject> RetrieveLocallyModifiedDB(string typeName)
        {
            return List(Rows(typeName).Where(o => o.locallyModified));
        }

        protected override List<IMelsanorDataObject> RetrieveCollectionMembersDB(string formatId, string typeName)
        {
            return List(Rows(typeName, FilterOptions.Deleted).Where(o => o.localCollectionId != null && o.localCollectionId.Contains(formatId)));
        }

        protected override List<IMelsanorDataObject> RetrieveLocalWithCollectionChangesDB(string typeName)
        {
            return List(Rows(typeName).Where(o => !string.IsNullOrEmpty(o.localCollectionIdAdded) || !string.IsNullOrEmpty(o.localCollectionIdRemoved)));
        }

        protected override void DeleteUserDataDB(string typeName, ScbeResponse response)
        {
            foreach (var row in Rows(typeName).ToList())
            {
                context.DataObjects.DeleteOnSubmit(row);
            }
            Submit(response);
        }

        protected override int CountLocallyModifiedDB(string typeName)
        {
            return Rows(typeName).Count(o => o.locallyModified);
        }

        private MelsanorSyncRecord SyncRecord<T>(string userId)
        {
            var typeName = ScbeObject.ScbeTypeName(typeof(T));
            return context.SyncRecords.FirstOrDefault(r => r.type == typeName && r.creatorId == userId);
        }

        /// <summary>
        /// 0 when the type was never synced for the user.
        /// </summary>
        internal override long RetrieveLastSyncTime<T>(string userId)
        {
            var record = SyncRecord<T>(userId);
            return record == null ? 0 : record.lastSyncTime;
        }

        internal override void UpdateLastSyncTime<T>(string userId, long lastSyncTime)
        {
            var record = SyncRecord<T>(userId);
            if (record == null)
            {
                record = new MelsanorSyncRecord { type = ScbeObject.ScbeTypeName(typeof(T)), creatorId = userId };
                context.SyncRecords.InsertOnSubmit(record);
            }
            record.lastSyncTime = lastSyncTime;
            Submit(null);
        }

        /// <summary>
        /// The LINQ to SQL store takes no SQL statements.
        /// </summary>
        internal override void SQLExecute(string execSQL)
        {
            throw new NotSupportedException("The LINQ to SQL store runs no SQL: " + execSQL);
        }
    }

    /// <summary>
    /// Local store in a database file of its own (melsanorPrivate.sdf), apart from the application's.
    /// </summary>
    class LocalStorageBackendPrivateDB : LocalStorageBackendSharedDB
    {
        public LocalStorageBackendPrivateDB()
            : base(MelsanorDataContextBase.DBConnectionStringPrefix + "melsanorPrivate.sdf")
        {
        }
    }
}
