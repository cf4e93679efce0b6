/*
 * Upgrades a version 0 database to version 1 by copying rows into a freshly built database rather
 * than altering the old one. Migrate opens the version 0 context through DBConnectionString,
 * rebuilds the target database, and inserts copies of the kept data objects and of every sync
 * record. It then submits, disposes both contexts and swaps the database files. When the old
 * database has no tables with data, it is deleted and false is returned.
 */
using System;
using System.Data.Linq;
using System.Linq;
using EvvoLor.DataContext.Version0;
using EvvoLor.DataModel;

namespace EvvoLor.DataContext.Version1
{
	internal class MelsanorDataContextVersion1 : MigrateDataContextBase, IMigrationDataContext
	{
		public MelsanorDataContextVersion1(string connectionString)
			: base(connectionString)
		{
		}

		public Table<MelsanorDataObject> DataObjects;
		public Table<MelsanorSyncRecord> SyncRecords;

		public bool Migrate(int NextSchemaVersion)
		{
			var previousDB = new MelsanorDataContextVersion0(DBConnectionString);
			// With nothing to carry over, the old database is deleted and false is returned, so no
			// new database is built.
			if (!previousDB.DoTablesExistWithData())
			{
				previousDB.DeleteDatabase();
				previousDB.Dispose();
				return false;
			}
			// Any existing target database is removed before CreateDatabase runs with
			// NextSchemaVersion.
			if (DatabaseExists()) DeleteDatabase();
			CreateDatabase(NextSchemaVersion);

			// Keeps rows that are not deleted, plus deleted rows still flagged locallyModified;
			// for example, deleted=true with locallyModified=false is dropped.
			var previousDataObjects = from o in previousDB.DataObjects
									  where (o.deleted == false || (o.deleted == true && o.locallyModified == true))
									  select o;
			foreach (var dataObject in previousDataObjects.ToList<Version0.MelsanorDataObject>())
			{
				// The empty string fills the new creatorId column. Because the target localId is
				// database generated, inserted rows get new ids rather than the copied ones.
				DataObjects.InsertOnSubmit(new MelsanorDataObject(dataObject.localId, "", dataObject.type, dataObject.locallyModified, dataObject.id, dataObject.deleted, dataObject.data, dataObject.melsanorObject));
			}

			var previousSyncRecords = from o in previousDB.SyncRecords
									  select o;
			foreach (var syncRecord in previousSyncRecords.ToList<Version0.MelsanorSyncRecord>())
			{
				var record = new MelsanorSyncRecord();
				record.creatorId = "";
				record.type = syncRecord.type;
				record.lastSyncTime = syncRecord.lastSyncTime;
				SyncRecords.InsertOnSubmit(record);
			}
			// All inserts go in one SubmitChanges, and both contexts are disposed before
			// SwapDatabaseFiles, whose result becomes Migrate's result.
			SubmitChanges();
			Dispose();
			previousDB.Dispose();
			return SwapDatabaseFiles();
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
