using System;
using System.Collections.Generic;
using System.Linq;

using SQLiteComponent;

namespace EvvoLor.DataContext
{
    /// <summary>
    /// Logic to determine if data structure migrations are needed, and to run
    /// those migrations.
    /// </summary>
    public class DataMigrationFactorySQLite
    {
        /// <summary>
        /// Set by IsMigrationNeeded and read by StartMigrations, so IsMigrationNeeded must run
        /// first or StartMigrations does nothing.
        /// </summary>
        private Boolean needLINQMigration = false;
        private Boolean needSQLiteMigration = false;
        private Boolean needCopyLinqToSQLite = false;
        /// <summary>
        /// Only assigned when no LINQ copy is needed; after a copy it stays 0, so Migrate starts
        /// from case 0.
        /// </summary>
        private Int32 CurrentSchemaVersion = 0;
        private SQLiteComponent.CSQLiteComponent sqlComp;
        
        public DataMigrationFactorySQLite( SQLiteComponent.CSQLiteComponent sqlComp )
        {
            this.sqlComp = sqlComp;
        }

        /// <summary>
        /// Checks to see if LINQ to SQL data migration is needed, then checks for SQLite Migration
        /// </summary>
        /// <returns></returns>
        public Boolean IsMigrationNeeded()
        {
            // verify prior migrations are not needed
            needLINQMigration = DataMigrationFactory.IsMigrationNeeded();
            // Must follow the LINQ check, because IsSQLiteMigrationNeeded reads needLINQMigration
            // to decide whether a copy is due.
            needSQLiteMigration = IsSQLiteMigrationNeeded();
            return needLINQMigration || needSQLiteMigration;
        }

        public Boolean IsSQLiteMigrationNeeded()
        {
            Boolean result = false;
            // our earliest migration needs to check that the LINQ to SQL data exist!  So FIRST, check for any of: data in the any file or schema not matching the old version
            if (needLINQMigration || DoesLINQDataBaseExistWithData())
            {
                // if we need to migrate our LINQ to SQL data, then we better do a migration, and have a late migration copy the linq data into the SQLite Data table
                needCopyLinqToSQLite = true;
                // A copy forces the SQLite path even when the stored SQLite version already equals
                // Version_In_Code.
                result = true;
            }
            // IF linq didnt need to, do we need a migration?
            else if ( (CurrentSchemaVersion = this.Version_In_DataBase ) < Version_In_Code)
            {
                // just do the migrations
                result = true;
            }
            // False when no LINQ data exists and the stored version is at or above
            // Version_In_Code, for example 2 against 2.
            return result;
        }

        /// <summary>
        /// Should only be called during "initialization", not any time later on.
        /// </summary>
        internal void StartMigrations()
        {
            // Any failure here is swallowed, so start-up continues with whatever steps already
            // completed.
            try
            {
                // IF we have already done the prior versions linq database migrations, then we can...
                if (needLINQMigration)
                {
                    // finish the prior version work
                    DataMigrationFactory.StartMigrations();
                }
                if (needSQLiteMigration)
                {
                    // The copy runs before Migrate so copied rows go through every schema step
                    // from version 0 onward.
                    if (needCopyLinqToSQLite)
                    {
                        // call the Linq2SQL we need to move our tables to, before migrations
                        Copy_LINQ_To_SQLite();
                    }
                    // Finally, migrate onward from the now, one-past-LINQ tables + contents
                    Migrate();
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Should only be called during "initialization", not any time later on.  Executes our SQLite migration steps, one at a time.
        /// Count from 1 to Version_In_DataBase, cummulatively executing all migration scripts.  Stop at Version_In_DataBase
        /// </summary>
        private void Migrate()
        {
            // While in a try/catch, do 
            while (this.Version_In_DataBase < Version_In_Code)
            {
                // The loop re-reads Version_In_DataBase each pass, so it only ends when a step
                // records a new version or an exception breaks it.
                try
                {
                    // each specific state, just run the appropriate SQL statement... (except for the latest state)
                    switch (CurrentSchemaVersion)
                    {
                        // Version 0 has no SQL step; advancing the counter lets case 1 run on the
                        // next pass.
                        case 0:
                            // Linq migrations occurred in the MelsanorDataContext, so we ignore the old version and declare it done
                            //  it isnt strictly correct that there are no writes to SQLite Database, but it is correct that
                            //  there is not a SQLite structure / hold over database.
                            ++CurrentSchemaVersion;
                            break;
                        case 1:
                            sqlComp.SQLExecute( "Begin Exclusive;");
                            // When the stored version already equals this step, the transaction is
                            // closed unchanged and only the counter moves on.
                            if (CurrentSchemaVersion == Version_In_DataBase)
                            {
                                sqlComp.SQLExecute("Commit;");
                            }
                            else
                            {
                                sqlComp.SQLExecute("ALTER TABLE MelsanorDataObjects ADD COLUMN BOGUS TEXT;");
                                sqlComp.SQLExecute("Commit;");
                                // The version is recorded only after the commit, so a failed ALTER
                                // leaves the stored version where it was.
                                Version_In_DataBase = CurrentSchemaVersion;
                            }
                            ++CurrentSchemaVersion;
                            break;
                        // If Version_In_Code exceeds every case here, no step raises the stored
                        // version and the while loop never ends.
                        default:    // have to update the code if Version_In_Code is larger than this value.
                            break;
                    }

                }
                catch (Exception)
                {
                    // a migration exception ends any forward migration chain
                    break;
                }
            }
        }

        /// <summary>
        /// copy the LINQ db into the SqLite db
        /// </summary>
        public Boolean Copy_LINQ_To_SQLite()
        {
            // Never set to false; a failure surfaces as an exception thrown to StartMigrations,
            // not as a false result.
            Boolean bResult = true;

            // Create a database table with the LINQ MelsanorDataObject Type as SQL Entry
            List<String> melsanorTypes = new List<string>();

            // Every insert and sync-time write below shares this one transaction, so a failure
            // before the commit leaves it open.
            sqlComp.SQLExecute("Begin Exclusive;");
            // Get the list of Entries in the database at this version state
            MelsanorDataContext context = new MelsanorDataContext(MelsanorDataContextBase.DBConnectionString);
            // Deleted rows that are also locally modified are read too, and the loop below copies
            // them so the pending deletion is kept.
            IQueryable<LinqDataObject> ParseableDataObjectJSON = context.DataObjects.Select(t => t).Where(t => t.deleted == false || (t.deleted == true && t.locallyModified == true));

            // append strings for LINQ
            foreach (LinqDataObject ddo in ParseableDataObjectJSON.ToList())
            {
                // dont try to parse dataobject s that are marked completely deleted.  Its not that the server wont accept things like POST ID:xxxx or PUT ID:xxxx the 
                // server as of 2.61 will balk with a 403 without auth.  locally modded, deleted objects are like recipe deleted, and need reinserted

                if (!ddo.deleted || ddo.locallyModified)
                {
                    // version 2.6: DONT REMOVE prefixed TYPE with '_' because they need not be UPLOADED until offline Sync()
                    String type = ddo.type;

                    // A null server id always inserts; a non-null id is inserted only when SQLite
                    // has no row with it, so ids are not duplicated.
                    if (ddo.id == null || sqlComp.Count(ddo.id) == 0)
                    {
                        // NULL fills the first column, so SQLite assigns that value itself; every
                        // text value is quoted through EscapeSql.
                        String sqlString = "INSERT INTO MelsanorDataObjects VALUES ( " +
                                    "NULL," +
                                    "'" + EscapeSql(ddo.creatorId) + "','" +
                                    EscapeSql(type) + "'," +
                                    Convert.ToInt32(ddo.locallyModified) + ",'" +
                                    EscapeSql(ddo.id) + "','" +
                                    EscapeSql(ddo.clientId) + "'," +
                                    Convert.ToInt32(ddo.deleted) + ",'" +
                                    EscapeSql(ddo.data) + "','" +
                                    EscapeSql(ddo.localCollectionId) + "','" +
                                    EscapeSql(ddo.localCollectionIdAdded) + "','" +
                                    EscapeSql(ddo.localCollectionIdRemoved) +
                                    "' );";

                        sqlComp.SQLExecute(sqlString);
                        // the type is parseable server side
                        if (ddo.id != null && !melsanorTypes.Contains(type))
                        {
                            // Only types with at least one copied server-side object get their
                            // sync times carried over below.
                            melsanorTypes.Add(type);
                        }
                    }
                }
            }

            // Get the list of sync records, and correspondingly insert a SYNC record into the SQLite table for each type.
            IOrderedQueryable<MelsanorSyncRecord> sync_records = context.SyncRecords.Where(t => t.type != null).Select(t => t).OrderBy(t => t.id);
            // RetrieveLastSyncTime returning 0 is treated as no stored entry.
            Int64 lastSyncTime = 0;


            foreach (MelsanorSyncRecord ddo in sync_records.ToList())
            {
                if (melsanorTypes.Contains(ddo.type))
                {
                    // objects of this records type were copied, so store their sync record now
                    lastSyncTime = sqlComp.RetrieveLastSyncTime(ddo.type ?? "", ddo.creatorId ?? "");
                    // An existing entry is replaced only by an earlier time, so the later sync
                    // pulls at least everything since the oldest record.
                    if (lastSyncTime == 0)
                    {
                        // insert a new entry
                        sqlComp.InsertLastSyncTime(ddo.lastSyncTime, ddo.type ?? "", ddo.creatorId ?? "");
                    }
                    else if (ddo.lastSyncTime < lastSyncTime)
                    {
                        // update the entry
                        sqlComp.UpdateLastSyncTime(ddo.lastSyncTime, ddo.type ?? "", ddo.creatorId ?? "");
                    }

                }
            }

            // commit the transaction!
            sqlComp.SQLExecute("Commit;");
            // delete the entire LINQ to SQL isolated storage
            context.DeleteDatabase();

            // The LINQ file is deleted only after the SQLite commit, so a failed copy keeps the
            // source data for a retry.
            context.Dispose();

            return bResult;
        }

        /// <summary>
        /// Makes a value safe to place inside a quoted SQL string literal.
        /// </summary>
        private static String EscapeSql(String value)
        {
            // Null becomes an empty string, so a null field is stored as '' rather than SQL NULL.
            return (value == null) ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Checks whether the LINQ to SQL database exists and holds any data; an existing but empty one is deleted.
        /// </summary>
        private Boolean DoesLINQDataBaseExistWithData()
        {
            // Any error reading the old file counts as no data, which sends start-up down the
            // schema-version check instead.
            Boolean result = false;
            MelsanorDataContext context = new MelsanorDataContext(MelsanorDataContextBase.DBConnectionString);
            try
            {
                if (context.DatabaseExists())
                {
                    if (context.DataObjects.Count() > 0 || context.SyncRecords.Count() > 0)
                    {
                        result = true;
                    }
                    else
                    {
                        // An existing but empty file is removed so later start-ups skip this
                        // check.
                        context.DeleteDatabase();
                    }
                }
            }
            catch
            {
                result = false;
            }
            context.Dispose();
            return result;
        }

        /// <summary>
        /// This is static class type to enable a way for the UnitTest to set the the VersionInCode to be different than the actual
        /// code.  Below is a more "clean" if implicit way to do unit testing of the scbeofflinefactory_sqlite.cs
        /// </summary>
        static private int _Version_In_Code_ForUnitTest = -1;
        static internal void setVersionInCodeForUnitTest(int value)
        { _Version_In_Code_ForUnitTest = value; }
        static internal void resetVersionInCodeAfterUnitTest()
        { _Version_In_Code_ForUnitTest = -1; }
        /// <summary>
        /// Retrieve current working code version (iterate this to get SQLite database for next migration script)
        /// </summary>
        static internal int Version_In_Code
        {
            get
            {
                // -1 or lower means no test override is set.
                if (_Version_In_Code_ForUnitTest > -1)
                {
                    return _Version_In_Code_ForUnitTest;
                }
                return SQLiteComponent.CSQLiteComponent.LATEST_VERSION;
            }
        }
        /// <summary>
        /// Retrieve and upgrade our recorded database version
        /// </summary>
        private int Version_In_DataBase
        {
            get
            {
                try
                {
                    // Any read failure counts as version 0, so every migration step runs from the
                    // start.
                    return sqlComp.GetLatestVersion();
                }
                catch
                {
                    // If there is an exception, act like there is no DB
                    return 0;
                }
            }
            set
            {
                try
                {
                    // The stored version only ever increases; equal or lower values are ignored.
                    if (value > sqlComp.GetLatestVersion())
                    {
                        sqlComp.SQLExecute(SQLiteComponent.CSQLiteComponent.LATEST_VERSION_SQL + " = " + value.ToString());
                    }
                }
                catch
                {
                }
            }  
        }
    }
}
