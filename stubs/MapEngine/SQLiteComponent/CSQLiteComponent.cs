// Stand-in for the vendor's native SQLite component, handed on to Microsoft.Data.Sqlite.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Data.Sqlite;

namespace SQLiteComponent
{
    /// <summary>
    /// The SQLite database melsanor.db in the isolated store: the object table MelsanorDataObjects,
    /// the last sync times per type and user, and the schema version.
    /// </summary>
    public class CSQLiteComponent : IDisposable
    {
        /// <summary>
        /// Schema version the code expects.
        /// </summary>
        public const int LATEST_VERSION = 1;

        /// <summary>
        /// Statement that the caller completes with " = n" to record the schema version.
        /// </summary>
        public const string LATEST_VERSION_SQL = "UPDATE MelsanorVersion SET version";

        private readonly SqliteConnection connection;

        public CSQLiteComponent()
        {
            connection = new SqliteConnection("Data Source=" + Path.Combine(IsolatedStorageFile.RootPath, "melsanor.db"));
            connection.Open();
            SQLExecute("CREATE TABLE IF NOT EXISTS MelsanorDataObjects (localId INTEGER PRIMARY KEY AUTOINCREMENT, creatorId TEXT, type TEXT, " +
                "locallyModified INTEGER, id TEXT, clientId TEXT, deleted INTEGER, data TEXT, localCollectionId TEXT, " +
                "localCollectionIdAdded TEXT, localCollectionIdRemoved TEXT);" +
                "CREATE TABLE IF NOT EXISTS MelsanorSyncRecords (type TEXT, creatorId TEXT, lastSyncTime INTEGER);" +
                "CREATE TABLE IF NOT EXISTS MelsanorVersion (version INTEGER);" +
                "INSERT INTO MelsanorVersion SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM MelsanorVersion);");
        }

        public void SQLExecute(string sql)
        {
            Command(sql).ExecuteNonQuery();
        }

        /// <summary>
        /// Number of stored objects with the given server id.
        /// </summary>
        public int Count(string id)
        {
            return Convert.ToInt32(Command("SELECT COUNT(*) FROM MelsanorDataObjects WHERE id = $id", "$id", id).ExecuteScalar());
        }

        /// <summary>
        /// The last sync time of the type for the user, 0 when none is stored.
        /// </summary>
        public long RetrieveLastSyncTime(string type, string creatorId)
        {
            var time = Command("SELECT lastSyncTime FROM MelsanorSyncRecords WHERE type = $type AND creatorId = $creatorId",
                "$type", type, "$creatorId", creatorId).ExecuteScalar();
            return time == null ? 0 : Convert.ToInt64(time);
        }

        public void InsertLastSyncTime(long lastSyncTime, string type, string creatorId)
        {
            Command("INSERT INTO MelsanorSyncRecords (type, creatorId, lastSyncTime) VALUES ($type, $creatorId, $time)",
                "$type", type, "$creatorId", creatorId, "$time", lastSyncTime).ExecuteNonQuery();
        }

        public void UpdateLastSyncTime(long lastSyncTime, string type, string creatorId)
        {
            Command("UPDATE MelsanorSyncRecords SET lastSyncTime = $time WHERE type = $type AND creatorId = $creatorId",
                "$type", type, "$creatorId", creatorId, "$time", lastSyncTime).ExecuteNonQuery();
        }

        public int GetLatestVersion()
        {
            return Convert.ToInt32(Command("SELECT version FROM MelsanorVersion").ExecuteScalar());
        }

        private SqliteCommand Command(string sql, params object[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }
            return command;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
