using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;

using System.Data.Linq;

namespace EvvoLor.DataContext.Version4
{
    class MelsanorDataContextVersion4 : MigrateDataContextBase, IMigrationDataContext
    {
        public Table<LinqDataObject> DataObjects;
        public Table<MelsanorSyncRecord> SyncRecords;

        public MelsanorDataContextVersion4(String connectionString)
            : base(connectionString)
        {  }

        /// <summary>
        /// Returns false when there was nothing to migrate or the file swap did not happen.
        /// </summary>
        public Boolean Migrate( Int32 NextSchemaVersion )
        {
            // look at prior data
            DataContext.Version3.MelsanorDataContextVersion3 previousVersion = new DataContext.Version3.MelsanorDataContextVersion3(DataContext.MelsanorDataContextBase.DBConnectionString);

            // first, make sure that there is data to migrate, 
            if (! previousVersion.DoTablesExistWithData() )
            {
                // if so, not much more to do, delete the LINQ db, and return false.
                previousVersion.DeleteDatabase();
                // The empty previous-version database is deleted before returning, so this check
                // is not repeated.
                previousVersion.Dispose();
                return false;
            }
            // delete the old version temp db, so the only remnant DB is from the previous version normal db
            if (this.DatabaseExists())
            {
                // Removes a temp file left by an interrupted run so CreateDatabase starts clean.
                this.DeleteDatabase();
            }
            // create temp db, first incase its corrupt on the way out, or create temp db needs to create it!
            this.CreateDatabase(NextSchemaVersion);

            // PRODUCTION CODE, ALWAYS COPY ALL DATA From previous database
            foreach (Version3.MelsanorDataObject ddo in previousVersion.DataObjects.Where(t => t.type != null && (t.deleted == false || (t.deleted == true && t.locallyModified == true))).Select(t => t).ToList())
            {
                // Rows with a null type are left behind; deleted rows are carried over only if
                // locally modified.
                this.DataObjects.InsertOnSubmit(new LinqDataObject(ddo.localId, ddo.creatorId,
                    ddo.type, ddo.locallyModified, ddo.id, 
                    ddo.clientId, ddo.deleted, 
                    ddo.data, ddo.localCollectionId, 
                    ddo.localCollectionIdAdded, ddo.localCollectionIdRemoved));
            }

            // copy user last query times
            foreach (MelsanorSyncRecord entry in previousVersion.SyncRecords.Select( o => o ).ToList())
            {
                // Sync records are inserted as the same entity objects read from the previous
                // context.
                this.SyncRecords.InsertOnSubmit(entry);
            }
            
            // after the table migration is done, save all changes made in this migration to SD saving context.
            this.SubmitChanges();
            
            // dispose of this LINQ to SQL context
            this.Dispose();
            // Both contexts are disposed before the swap so neither keeps a file open while it is
            // deleted or moved.
            previousVersion.Dispose();

            // then delete the actual original context file, and swap this backed up file with that filename 
            return this.SwapDatabaseFiles();
        }

        /// <summary>
        /// Overridden virtual member function that uses the DataContext descendant run-time type to check tables... But use IQueryable Not IEnumerable functions!!
        /// </summary>
        /// <returns>True if the tables have data</returns>
        public override Boolean CheckTablesAndData()
        {
            return this.DataObjects.Count() > 0 || this.SyncRecords.Count() > 0;
        }
    }
}
