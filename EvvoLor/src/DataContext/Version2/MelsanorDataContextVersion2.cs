/*
 * Upgrades a version 1 database to version 2 in place instead of copying rows. Migrate opens the
 * version 1 context. If that context holds data, a schema updater adds the clientId column to the
 * data object table, sets the schema version to NextSchemaVersion and executes, and then both
 * contexts are disposed. If it holds no data, the old database is deleted and false is returned.
 */
using Microsoft.Phone.Data.Linq;
using EvvoLor.DataContext.Version1;
using System;
using System.Data.Linq;
using System.Linq;

namespace EvvoLor.DataContext.Version2
{
	class MelsanorDataContextVersion2 : MigrateDataContextBase, IMigrationDataContext
	{
		public MelsanorDataContextVersion2(string connectionString)
			: base(connectionString)
		{
		}

		public Table<MelsanorDataObject> DataObjects;
		public Table<MelsanorSyncRecord> SyncRecords;

		public bool Migrate(int NextSchemaVersion)
		{
			var previousDB = new MelsanorDataContextVersion1(DBConnectionString);
			if (!previousDB.DoTablesExistWithData())
			{
				previousDB.DeleteDatabase();
				previousDB.Dispose();
				return false;
			}
			// no schema build needed, previous version has the same schema, just add some columns
			DatabaseSchemaUpdater dbSchemaUpdater = previousDB.CreateDatabaseSchemaUpdater();
			dbSchemaUpdater.AddColumn<MelsanorDataObject>("clientId");
			dbSchemaUpdater.DatabaseSchemaVersion = NextSchemaVersion;
			// Execute applies the added column and the new version number together.
			dbSchemaUpdater.Execute();

			// Both contexts are disposed; unlike version 1 there is no file swap, since the
			// upgrade happened inside the same database.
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
			return (newDoWithData.Count() > 0) || (newSrWithData.Count() > 0);
		}
	}
}
