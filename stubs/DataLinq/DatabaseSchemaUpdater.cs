// Stand-in for the phone's LINQ to SQL schema updater (Microsoft.Phone.Data.Linq).
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Microsoft.Phone.Data.Linq
{
    /// <summary>
    /// Collects schema changes and the new schema version of an existing database; Execute writes them.
    /// </summary>
    public sealed class DatabaseSchemaUpdater
    {
        private readonly DataContext context;
        private readonly List<KeyValuePair<string, string>> addedColumns = new List<KeyValuePair<string, string>>();

        internal DatabaseSchemaUpdater(DataContext context)
        {
            this.context = context;
            DatabaseSchemaVersion = (int)context.Read()["version"];
        }

        public int DatabaseSchemaVersion { get; set; }

        /// <summary>
        /// Adds the column that the named property of T maps to; existing rows get null.
        /// </summary>
        public void AddColumn<T>(string columnPropertyName)
        {
            var table = typeof(T).GetCustomAttribute<TableAttribute>();
            var column = typeof(T).GetProperty(columnPropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .GetCustomAttribute<ColumnAttribute>();
            addedColumns.Add(new KeyValuePair<string, string>(table != null && table.Name != null ? table.Name : typeof(T).Name,
                column.Name ?? columnPropertyName));
        }

        public void Execute()
        {
            var data = context.Read();
            foreach (var added in addedColumns)
            {
                var table = (JObject)data["tables"][added.Key];
                ((JArray)table["columns"]).Add(added.Value);
                foreach (JObject row in table["rows"])
                {
                    row[added.Value] = JValue.CreateNull();
                }
            }
            addedColumns.Clear();
            data["version"] = DatabaseSchemaVersion;
            context.Write(data);
        }
    }

    public static class Extensions
    {
        public static DatabaseSchemaUpdater CreateDatabaseSchemaUpdater(this DataContext dataContext)
        {
            return new DatabaseSchemaUpdater(dataContext);
        }
    }
}
