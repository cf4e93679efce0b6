// Stand-in for LINQ to SQL's mapping attributes (System.Data.Linq.Mapping): the properties the program sets.
using System;

namespace System.Data.Linq.Mapping
{
    /// <summary>
    /// Marks a class as a table; the table is named after the class unless Name is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Marks a property as a column of its table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
        public UpdateCheck UpdateCheck { get; set; }
    }

    public enum AutoSync
    {
        Default,
        Always,
        Never,
        OnInsert,
        OnUpdate
    }

    public enum UpdateCheck
    {
        Always,
        Never,
        WhenChanged
    }
}
