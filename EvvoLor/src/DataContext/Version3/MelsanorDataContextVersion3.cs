/*
 * Upgrades a version 2 database to version 3 in place. Migrate opens the version 2 context through
 * DBConnectionString, and if the old database has no tables with data it deletes that database and
 * returns false. Otherwise a schema updater adds three columns to the data object table, records
 * NextSchemaVersion and executes; both contexts are then disposed and true is returned.
 * CheckTablesAndData reports whether either table holds a row.
 */
using Microsoft.Phone.Data.Linq;
using EvvoLor.DataContext.Version2;
using System;
using System.Data.Linq;
using System.Linq;

namespace EvvoLor.DataContext.Version3
{
    class MelsanorDataContextVersion3 : MigrateDataContextBase, IMigrationDataContext
    {
        public MelsanorDataContextVersion3(string connectionString)
            : base(connectionString)
        {
        }

        public Table<MelsanorDataObject> DataObjects;
        public Table<MelsanorSyncRecord> SyncRecords;

        public bool Migrate(int NextSchemaVersion)
        {
            var previousDB = new MelsanorDataContextVersion2(DBConnectionString);
            // An old database without data is deleted rather than upgraded, and false tells the
            // caller no upgrade took place.
            if (!previousDB.DoTablesExistWithData())
            {
                previousDB.DeleteDatabase();
                previousDB.Dispose();
                return false;
            }
            // no schema build needed, previous version has the same schema, just add some columns
            DatabaseSchemaUpdater dbSchemaUpdater = previousDB.CreateDatabaseSchemaUpdater();
            dbSchemaUpdater.AddColumn<MelsanorDataObject>("localCollectionId");
            dbSchemaUpdater.AddColumn<MelsanorDataObject>("localCollectionIdAdded");
            dbSchemaUpdater.AddColumn<MelsanorDataObject>("localCollectionIdRemoved");
            // Setting the version on the updater before Execute applies it together with the three
            // columns.
            dbSchemaUpdater.DatabaseSchemaVersion = NextSchemaVersion;
            dbSchemaUpdater.Execute();

            // No file swap is needed, because the columns were added to the existing database.
            base.Dispose();
            previousDB.Dispose();

            return true;
        }
        public override bool CheckTablesAndData()
        {
            // see if our new tables have data 
            var newDoWithData = from o in DataObjects
                                where true
                                select true;
            var newSrWithData = from o in SyncRecords
                                where true
                                select true;
            // Because || short-circuits, the sync record table is counted only when the data
            // object table is empty.
            return (newDoWithData.Count() > 0) || (newSrWithData.Count() > 0);
        }
    }
}
