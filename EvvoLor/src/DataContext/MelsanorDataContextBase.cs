using System;
using System.Linq;
using System.Data.Linq;
using System.IO.IsolatedStorage;

using Microsoft.Phone.Data.Linq;
using Microsoft.Phone.Data.Linq.Mapping;

namespace EvvoLor.DataContext
{
    /// <summary>
    /// General database context base class, part of DataMigration system; derived classes 
    /// are the database-versions that will be consumed by the DataMigrationFactory class.
    /// </summary>
    abstract class MelsanorDataContextBase : System.Data.Linq.DataContext
    {
        // all versions use the same DB structures!!!
        public const string DBDefaultFile = "melsanor.sdf";
        public const string DBTempFile = "melsanorTEMP.sdf";

        public const string DBConnectionStringPrefix    = "Data Source=isostore:/";
        /// <summary>
        /// Built from the prefix and the file name; DBFile's setter rebuilds the connection string
        /// in the same way.
        /// </summary>
        public const string DBDefaultConnectionString   = DBConnectionStringPrefix + DBDefaultFile; //"Data Source=isostore:/melsanor.sdf";
        public const string DBTEMPConnectionString      = DBConnectionStringPrefix + DBTempFile; //"Data Source=isostore:/melsanorTEMP.sdf";

        /// <summary>
        /// Defaults point to the normal file, so contexts can be built without any setup.
        /// </summary>
        private static string _DBConnectionString = DBDefaultConnectionString; //default constructor, to let tests run
        private static string _DBFile = DBDefaultFile; //default constructor, to let tests run

        /// <summary>
        /// A null argument uses the current static DBConnectionString, read at construction time.
        /// </summary>
        public MelsanorDataContextBase( string connectionString = null ) : base(connectionString == null ? DBConnectionString : connectionString) { }

        /// <summary>
        /// Migration clases provide Static property reasignment of this value, but
        /// these static changes have little effect on outcome, since these tables arent dropped at
        /// Constructor, avoiding Read-Only physcal file issues in a DataContextBase.
        /// </summary>
        public static String DBConnectionString
        {
            get
            { return _DBConnectionString; }
            internal set
            {
                if (_DBConnectionString != value)
                {
                    _DBConnectionString = value;
                }
            }
        }

        /// <summary>
        /// Migration clases provide Static property reasignment of this value, but
        /// these static changes have little effect on outcome, since these tables arent dropped at
        /// Constructor, avoiding Read-Only physcal file issues in a DataContextBase.
        /// </summary>
        public static String DBFile
        {
            get
            { return _DBFile; }
            internal set
            {
                if (_DBFile != value)
                {
                    _DBFile = value;
                    // Changing the file also repoints the connection string, keeping the two in
                    // step.
                    DBConnectionString = DBConnectionStringPrefix + value;
                }
            }
        }

        public Int32 CurrentSchemaVersion
        {
            get
            {
                // Each read and write creates a new schema updater against the open database.
                var dbUpdater = this.CreateDatabaseSchemaUpdater();
                return dbUpdater.DatabaseSchemaVersion;
            }
            internal set
            {
                var dbUpdater = this.CreateDatabaseSchemaUpdater();
                dbUpdater.DatabaseSchemaVersion = value;
                // The new version is persisted only when Execute runs.
                dbUpdater.Execute();
            }
        }

        /// <summary>
        /// Create specific DB at specific version.   If version is -1, then use LatestVersion from DatabaseVersion
        /// </summary>
        public void CreateDatabase(int version = -1)
        {
            // The schema version is stamped right after creation; creating an existing database
            // throws before any version is set.
            base.CreateDatabase();
            if (version == -1)
            {
                this.CurrentSchemaVersion = DatabaseVersion.LatestVersion;
            }
            else
            {
                this.CurrentSchemaVersion = version;
            }
        }
    }

    /// <summary>
    /// Abstract class for Tasks such as checking tables, swapping in files,
    /// migrating tables and anything else we might need.
    /// </summary>
    abstract class MigrateDataContextBase : MelsanorDataContextBase
    {
        public MigrateDataContextBase(string connectionString)
            : base(connectionString)
        { }

        // Expected to be overridden in derived class, implementing only
        // to allow other methods in this base class to use it in their operation.
        public abstract Boolean CheckTablesAndData();

        /// <summary>
        /// Delete the specified file, move the file, to overwrite any deleted file
        /// </summary>
        public Boolean SwapDatabaseFiles()
        {
            // Both files must exist; otherwise nothing is deleted or moved and false is returned.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.FileExists(MelsanorDataContextBase.DBFile))
                {
                    return false;
                }
                if (!storage.FileExists(DBTempFile))
                {
                    return false;
                }
                // delete the melsanor.sdf file
                storage.DeleteFile(DBFile);
                // move the melsanorTEMP.sdf TO melsanor.sdf
                storage.MoveFile(DBTempFile, DBFile);
                return true;
            }
        }

        /// <summary>
        /// Safe CheckTablesAndData function.  It catches exceptions thrown by the DB engines
        /// </summary>
        /// <returns></returns>
        public Boolean DoTablesExistWithData()
        {
            // catches exceptions when migrations arent actually needed.
            try
            {
                // Any exception, including a missing table, counts as having no data.
                return CheckTablesAndData();
            }
            catch
            {
                // catch all, including SQLException, SecurityExcpetion, 
                return false;
            }
        }
    }
}
