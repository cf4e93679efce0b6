// Stand-in for LINQ to SQL's DataContext (System.Data.Linq): a database is a JSON file in the isolated store.
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace System.Data.Linq
{
    /// <summary>
    /// A database of the Table&lt;T&gt; members of the derived class. The connection string
    /// ("isostore:/X.sdf" or "Data Source=isostore:/X.sdf") names the file in the isolated store;
    /// it holds {"version": n, "tables": {name: {"columns": [...], "nextId": n, "rows": [...]}}}.
    /// </summary>
    public class DataContext : IDisposable
    {
        private readonly ITable[] tables;

        public DataContext(string fileOrConnection)
        {
            FilePath = Path.Combine(IsolatedStorageFile.RootPath, FileName(fileOrConnection).TrimStart('/'));
            var members = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Table<>));
            tables = members.Select(f =>
            {
                var table = (ITable)Activator.CreateInstance(f.FieldType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                f.SetValue(this, table);
                return table;
            }).ToArray();
        }

        internal string FilePath { get; private set; }

        private static string FileName(string fileOrConnection)
        {
            var source = fileOrConnection.Split(';')
                .Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase)) ?? fileOrConnection;
            source = source.Substring(source.IndexOf('=') + 1).Trim();
            return source.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase) ? source.Substring("isostore:".Length) : source;
        }

        public bool DatabaseExists()
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// Creates the file with an empty table for each Table&lt;T&gt; member, at schema version 0.
        /// </summary>
        public void CreateDatabase()
        {
            if (DatabaseExists())
            {
                throw new InvalidOperationException("Database already exists: " + FilePath);
            }
            var data = new JObject(new JProperty("version", 0), new JProperty("tables", new JObject()));
            foreach (var table in tables)
            {
                data["tables"][table.Name] = new JObject(new JProperty("columns", new JArray(table.Columns)),
                    new JProperty("nextId", 1), new JProperty("rows", new JArray()));
            }
            Write(data);
            foreach (var table in tables)
            {
                table.Reset();
            }
        }

        public void DeleteDatabase()
        {
            if (!DatabaseExists())
            {
                throw new InvalidOperationException("Database does not exist: " + FilePath);
            }
            File.Delete(FilePath);
            foreach (var table in tables)
            {
                table.Reset();
            }
        }

        /// <summary>
        /// Writes pending inserts and deletes, and the current values of every row read, to the file.
        /// One submit at a time, as the phone's database engine takes them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SubmitChanges()
        {
            var data = Read();
            foreach (var table in tables)
            {
                table.Submit((JObject)data["tables"][table.Name]);
            }
            Write(data);
        }

        internal JObject Read()
        {
            if (!DatabaseExists())
            {
                throw new InvalidOperationException("Database does not exist: " + FilePath);
            }
            return JObject.Parse(File.ReadAllText(FilePath));
        }

        internal void Write(JObject data)
        {
            File.WriteAllText(FilePath, data.ToString());
        }

        public void Dispose()
        {
        }
    }
}
