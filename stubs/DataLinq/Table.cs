// Stand-in for LINQ to SQL's Table<T> (System.Data.Linq): the rows of one table, queried in memory.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace System.Data.Linq
{
    internal interface ITable
    {
        string Name { get; }
        string[] Columns { get; }
        void Submit(JObject stored);
        void Reset();
    }

    /// <summary>
    /// Rows are read from the file on first use; queries run over them in memory. Rows read stay
    /// tracked, so changed values are written by the next SubmitChanges. Columns of the stored
    /// table that T does not map are kept as they are.
    /// </summary>
    public sealed class Table<TEntity> : IQueryable<TEntity>, ITable where TEntity : class
    {
        private readonly DataContext context;
        private readonly Dictionary<string, PropertyInfo> columns;
        private List<TEntity> rows;
        private IQueryable<TEntity> query;
        private readonly List<TEntity> inserts = new List<TEntity>();
        private readonly List<TEntity> deletes = new List<TEntity>();

        internal Table(DataContext context)
        {
            this.context = context;
            var table = typeof(TEntity).GetCustomAttribute<TableAttribute>();
            Name = table != null && table.Name != null ? table.Name : typeof(TEntity).Name;
            columns = typeof(TEntity).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.GetCustomAttribute<ColumnAttribute>() != null)
                .ToDictionary(p => p.GetCustomAttribute<ColumnAttribute>().Name ?? p.Name);
        }

        public string Name { get; private set; }

        public string[] Columns
        {
            get { return columns.Keys.ToArray(); }
        }

        public void InsertOnSubmit(TEntity entity)
        {
            inserts.Add(entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            deletes.Add(entity);
        }

        /// <summary>
        /// Reads the rows; a missing table or a mapped column the table lacks fails like a query on a wrong schema.
        /// </summary>
        private IQueryable<TEntity> Load()
        {
            if (query != null)
            {
                return query;
            }
            var table = context.Read()["tables"][Name] as JObject;
            if (table == null)
            {
                throw new InvalidOperationException("The table does not exist: " + Name);
            }
            var missing = columns.Keys.Except(table["columns"].Values<string>()).FirstOrDefault();
            if (missing != null)
            {
                throw new InvalidOperationException("The column name is not valid: " + Name + "." + missing);
            }
            rows = new List<TEntity>();
            foreach (JObject row in table["rows"])
            {
                var entity = (TEntity)Activator.CreateInstance(typeof(TEntity), true);
                foreach (var column in columns)
                {
                    var value = row[column.Key];
                    if (value != null && value.Type != JTokenType.Null)
                    {
                        column.Value.SetValue(entity, value.ToObject(column.Value.PropertyType));
                    }
                }
                rows.Add(entity);
            }
            query = rows.AsQueryable();
            return query;
        }

        /// <summary>
        /// Writes the changes into the table as stored now, row by primary key, so rows that
        /// another context wrote meanwhile stay.
        /// </summary>
        void ITable.Submit(JObject table)
        {
            if (query == null && inserts.Count == 0 && deletes.Count == 0)
            {
                return;
            }
            Load();
            // Queries running meanwhile go on over the rows as they were.
            rows = new List<TEntity>(rows);
            var stored = (JArray)table["rows"];
            var key = columns.First(c => c.Value.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey);
            Func<TEntity, JObject> rowOf = entity => stored.Cast<JObject>()
                .FirstOrDefault(r => JToken.DeepEquals(r[key.Key], JToken.FromObject(key.Value.GetValue(entity))));
            foreach (var entity in deletes)
            {
                rows.Remove(entity);
                var row = rowOf(entity);
                if (row != null)
                {
                    row.Remove();
                }
            }
            var nextId = (int)table["nextId"];
            foreach (var entity in inserts)
            {
                foreach (var generated in columns.Values.Where(p => p.GetCustomAttribute<ColumnAttribute>().IsDbGenerated))
                {
                    generated.SetValue(entity, Convert.ChangeType(nextId, generated.PropertyType));
                }
                nextId++;
                rows.Add(entity);
                var row = new JObject(table["columns"].Values<string>().Select(c => new JProperty(c, null)));
                row[key.Key] = JToken.FromObject(key.Value.GetValue(entity));
                stored.Add(row);
            }
            inserts.Clear();
            deletes.Clear();
            table["nextId"] = nextId;
            query = rows.AsQueryable();
            foreach (var entity in rows)
            {
                var row = rowOf(entity);
                if (row == null)
                {
                    continue;
                }
                foreach (var column in columns)
                {
                    var value = column.Value.GetValue(entity);
                    row[column.Key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                }
            }
        }

        void ITable.Reset()
        {
            query = null;
            rows = null;
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return Load().Expression; }
        }

        public IQueryProvider Provider
        {
            get { return Load().Provider; }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return Load().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
