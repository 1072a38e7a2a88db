// Stand-in for DNN's data layer (DotNetNuke.Data, DotNetNuke.ComponentModel.DataAnnotations): repositories that
// map the entities' attributes onto the site's database, PostgreSQL through Npgsql in place of SQL Server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Caching;
using DotNetNuke.Common.Utilities;
using DotNetNuke.ComponentModel.DataAnnotations;
using Npgsql;

namespace DotNetNuke.ComponentModel.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName) { TableName = tableName; }
        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string columnName) { ColumnName = columnName; }
        public string ColumnName { get; set; }
        /// <summary>
        /// This defaults to false here, so Insert writes the key column unless AutoIncrement is
        /// set; in DNN it defaults to true.
        /// </summary>
        public bool AutoIncrement { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CacheableAttribute : Attribute
    {
        /// <summary>
        /// The cache key and priority are dropped and nothing here caches; DNN's attribute keeps
        /// them, and its repository caches the rows under that key.
        /// </summary>
        public CacheableAttribute(string cacheKey, CacheItemPriority priority) { }
        public int CacheTimeOut { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnNameAttribute : Attribute
    {
        public ColumnNameAttribute(string columnName) { ColumnName = columnName; }
        public string ColumnName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreColumnAttribute : Attribute { }
}

namespace DotNetNuke.Data
{
    public interface IRepository<T> where T : class
    {
        IEnumerable<T> Find(string sqlCondition, params object[] args);
        void Insert(T item);
        void Delete(T item);
    }

    public interface IDataContext : IDisposable
    {
        IRepository<T> GetRepository<T>() where T : class;
    }

    public class DataContext : IDataContext
    {
        readonly NpgsqlConnection connection = Database.Open();

        public static IDataContext Instance() { return new DataContext(); }

        public IRepository<T> GetRepository<T>() where T : class { return new Repository<T>(connection); }

        public void Dispose() { connection.Dispose(); }
    }

    class Repository<T> : IRepository<T> where T : class
    {
        readonly NpgsqlConnection connection;
        /// <summary>
        /// The table name is used exactly as written; DNN's mapper prefixes it with the configured
        /// object qualifier.
        /// </summary>
        readonly string table = typeof(T).GetCustomAttribute<TableNameAttribute>().TableName;
        readonly PrimaryKeyAttribute key = typeof(T).GetCustomAttribute<PrimaryKeyAttribute>();
        readonly Dictionary<string, PropertyInfo> columns = typeof(T).GetProperties()
            .Where(p => !p.IsDefined(typeof(IgnoreColumnAttribute)))
            .ToDictionary(p => p.GetCustomAttribute<ColumnNameAttribute>()?.ColumnName ?? p.Name, StringComparer.OrdinalIgnoreCase);

        public Repository(NpgsqlConnection connection) { this.connection = connection; }

        public IEnumerable<T> Find(string sqlCondition, params object[] args)
        {
            var items = new List<T>();
            // The condition always follows "SELECT * FROM table"; DNN leaves a condition that
            // already starts with SELECT as it is.
            using (var reader = Database.Command(connection, "SELECT * FROM " + table + " " + sqlCondition, args).ExecuteReader())
                while (reader.Read())
                {
                    var item = Activator.CreateInstance<T>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        if (columns.TryGetValue(reader.GetName(i), out var property) && !reader.IsDBNull(i))
                            property.SetValue(item, reader.GetValue(i));
                    items.Add(item);
                }
            return items;
        }

        public void Insert(T item)
        {
            var values = columns.Where(c => !(key.AutoIncrement && c.Key == key.ColumnName)).ToList();
            var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}) RETURNING {3}", table,
                string.Join(", ", values.Select(c => c.Key)), string.Join(", ", values.Select((c, i) => "@" + i)), key.ColumnName);
            var id = Database.Command(connection, sql, values.Select(c => c.Value.GetValue(item)).ToArray()).ExecuteScalar();
            columns[key.ColumnName].SetValue(item, id);
        }

        public void Delete(T item)
        {
            Database.Command(connection, "DELETE FROM " + table + " WHERE " + key.ColumnName + " = @0",
                new[] { columns[key.ColumnName].GetValue(item) }).ExecuteNonQuery();
        }
    }

    // The site's database, reached with the connection string that DNN's data provider names.
    static class Database
    {
        public static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(Config.GetConnectionString());
            connection.Open();
            return connection;
        }

        public static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] args)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue(i.ToString(), args[i] ?? DBNull.Value);
            return command;
        }

        public static List<object[]> Query(string sql, params object[] args)
        {
            var rows = new List<object[]>();
            using (var connection = Open())
            using (var reader = Command(connection, sql, args).ExecuteReader())
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            return rows;
        }

        public static void Execute(string sql, params object[] args)
        {
            using (var connection = Open())
                Command(connection, sql, args).ExecuteNonQuery();
        }
    }
}
