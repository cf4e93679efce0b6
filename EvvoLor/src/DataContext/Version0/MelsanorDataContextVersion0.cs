/*
 * Maps the version 0 tables, where the migration chain starts. Migrate copies nothing and only
 * sets CurrentSchemaVersion to 0. CheckTablesAndData returns true when either the data object
 * table or the sync record table holds at least one row.
 */
using System;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using EvvoLor.DataContext.Version1;

namespace EvvoLor.DataContext.Version0
{
	class MelsanorDataContextVersion0 : MigrateDataContextBase, IMigrationDataContext
	{
		public MelsanorDataContextVersion0(string connectionString)
			: base(connectionString)
		{
		}

		public Table<MelsanorDataObject> DataObjects;
		public Table<MelsanorSyncRecord> SyncRecords;

		public bool Migrate(int NextSchemaVersion)
		{
			CurrentSchemaVersion = 0; // We always start at 0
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
			// Because || short-circuits, the sync record count runs only when the data object
			// table is empty.
			return (newDoWithData.Count() > 0) || (newSrWithData.Count() > 0);
		}
	}
}
