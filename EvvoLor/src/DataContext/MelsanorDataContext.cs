/*
 * Data context over the DataObjects and SyncRecords tables, whose Initialize creates the database
 * when it is absent and rebuilds it when either table cannot be queried.
 */
using System;
using System.Data.Linq;
using System.Linq;
using EvvoLor.DataObjects;

namespace EvvoLor.DataContext
{
    class MelsanorDataContext : MelsanorDataContextBase
    {
        public Table<LinqDataObject> DataObjects;
        public Table<MelsanorSyncRecord> SyncRecords;

        public MelsanorDataContext(string connectionString = null)
            : base(connectionString)
        {
        }

        public void Initialize()
        {
            if (!DatabaseExists())
            {
                CreateDatabase();
            }

            try
            {
                // Counting each table checks that its schema can be queried; on failure the
                // database is deleted and recreated empty, and stored rows are lost.
                DataObjects.Select(o => true).Count();
                SyncRecords.Select(o => true).Count();
            }
            catch (Exception)
            {
                DeleteDatabase();
                CreateDatabase();
            }
        }
    }
}
