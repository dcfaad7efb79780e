// Stand-in for LINQ to SQL on the phone (System.Data.Linq, System.Data.Linq.Mapping, Microsoft.Phone.Data.Linq):
// the database ("isostore:/Projects.sdf") is a JSON file in the store. [Column] members, public or private, are kept;
// IsDbGenerated keys are given on SubmitChanges; associations are filled from the keys; one object per row in a
// context; the schema version is kept in the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync
    {
        Default,
        Always,
        Never,
        OnInsert,
        OnUpdate
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public bool IsVersion { get; set; }
        public AutoSync AutoSync { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class AssociationAttribute : Attribute
    {
        public string Storage { get; set; }
        public string ThisKey { get; set; }
        public string OtherKey { get; set; }
        public bool IsForeignKey { get; set; }
    }
}

namespace System.Data.Linq
{
    /// <summary>
    /// A row version; the stand-in keeps no versions.
    /// </summary>
    public sealed class Binary
    {
    }

    public struct EntityRef<TEntity> where TEntity : class
    {
        public TEntity Entity { get; set; }
    }

    public class EntitySet<TEntity> : Collection<TEntity> where TEntity : class
    {
        public void Assign(IEnumerable<TEntity> entitySource)
        {
            var items = entitySource.ToList();
            Clear();
            foreach (var item in items)
                Add(item);
        }
    }

    public sealed class Table<TEntity> : IEnumerable<TEntity> where TEntity : class
    {
        readonly DataContext context;

        internal Table(DataContext context)
        {
            this.context = context;
        }

        public void InsertOnSubmit(TEntity entity)
        {
            context.Inserts.Add(entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            context.Deletes.Add(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (var entity in entities.ToList())
                DeleteOnSubmit(entity);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            // Each enumeration copies the rows this context has read, so queries over a table run
            // in memory as LINQ to Objects; the real Table<TEntity> is IQueryable and turns them
            // into SQL.
            return context.Rows(typeof(TEntity)).Cast<TEntity>().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DataContext : IDisposable
    {
        readonly string file;
        readonly Dictionary<Type, List<object>> rows = new Dictionary<Type, List<object>>();
        internal readonly List<object> Inserts = new List<object>();
        internal readonly List<object> Deletes = new List<object>();
        internal JsonObject Data;

        public DataContext(string fileOrConnection)
        {
            // Only the Data Source entry is read; other connection-string settings that the
            // phone's LINQ to SQL honours, such as Password or File Mode, are ignored.
            var source = fileOrConnection.Split(';').Select(p => p.Split(new[] { '=' }, 2)).First(p => p[0].Trim() == "Data Source")[1].Trim();
            file = IsolatedStorageFile.Map(source.Replace("isostore:", ""));
            if (File.Exists(file))
                Data = JsonNode.Parse(File.ReadAllText(file)).AsObject();
        }

        public bool DatabaseExists()
        {
            return File.Exists(file);
        }

        public void CreateDatabase()
        {
            Data = new JsonObject { ["Version"] = 0, ["Tables"] = new JsonObject() };
            Write();
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return new Table<TEntity>(this);
        }

        internal static IEnumerable<MemberInfo> Columns(Type type)
        {
            // Members marked IsVersion are skipped, so no row version is stored or checked on
            // update, unlike LINQ to SQL, which uses it to detect conflicting changes.
            return type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.GetCustomAttribute<ColumnAttribute>() != null && !m.GetCustomAttribute<ColumnAttribute>().IsVersion);
        }

        static Type TypeOf(MemberInfo member)
        {
            return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
        }

        static object Read(MemberInfo member, object entity)
        {
            return member is FieldInfo ? ((FieldInfo)member).GetValue(entity) : ((PropertyInfo)member).GetValue(entity);
        }

        static void Write(MemberInfo member, object entity, object value)
        {
            if (member is FieldInfo)
                ((FieldInfo)member).SetValue(entity, value);
            else
                ((PropertyInfo)member).SetValue(entity, value);
        }

        static MemberInfo Member(Type type, string name)
        {
            return type.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First();
        }

        static MemberInfo Key(Type type)
        {
            return Columns(type).First(m => m.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey);
        }

        /// <summary>
        /// The table's objects, read from the file once per context, with their associations.
        /// </summary>
        internal List<object> Rows(Type type)
        {
            lock (rows)
            {
                List<object> list;
                if (rows.TryGetValue(type, out list))
                    return list;
                list = new List<object>();
                rows[type] = list;
                var table = Data == null ? null : Data["Tables"][type.Name] as JsonArray;
                foreach (var row in table ?? new JsonArray())
                {
                    var entity = Activator.CreateInstance(type, true);
                    foreach (var column in Columns(type))
                    {
                        var value = row[column.Name];
                        if (value != null)
                            Write(column, entity, value.Deserialize(TypeOf(column)));
                    }
                    list.Add(entity);
                }
                foreach (var entity in list)
                    Associate(entity);
                return list;
            }
        }

        void Associate(object entity)
        {
            var type = entity.GetType();
            foreach (var member in type.GetProperties().Where(p => p.GetCustomAttribute<AssociationAttribute>() != null))
            {
                var association = member.GetCustomAttribute<AssociationAttribute>();
                var storage = (FieldInfo)Member(type, association.Storage);
                var other = storage.FieldType.GetGenericArguments()[0];
                if (association.OtherKey != null)
                {
                    var key = Read(Key(type), entity);
                    var set = (IList)storage.GetValue(entity);
                    foreach (var child in Rows(other).Where(c => Equals(Read(Member(other, association.OtherKey), c), key)))
                        if (!set.Contains(child))
                            set.Add(child);
                }
                else
                {
                    var key = Read(Member(type, association.ThisKey), entity);
                    var parent = Rows(other).FirstOrDefault(p => Equals(Read(Key(other), p), key));
                    var reference = Activator.CreateInstance(storage.FieldType);
                    storage.FieldType.GetProperty("Entity").SetValue(reference, parent);
                    storage.SetValue(entity, reference);
                }
            }
        }

        /// <summary>
        /// Inserts take their generated keys, deletes go, and every object of the context is written back.
        /// </summary>
        public void SubmitChanges()
        {
            lock (rows)
            {
                foreach (var entity in Inserts)
                {
                    var list = Rows(entity.GetType());
                    var key = Key(entity.GetType());
                    if (key.GetCustomAttribute<ColumnAttribute>().IsDbGenerated)
                        Write(key, entity, list.Select(e => (int)Read(key, e)).DefaultIfEmpty(0).Max() + 1);
                    list.Add(entity);
                }
                foreach (var entity in Deletes)
                    Rows(entity.GetType()).Remove(entity);
                Inserts.Clear();
                Deletes.Clear();
                if (Data == null)
                    return;
                var tables = Data["Tables"].AsObject();
                foreach (var pair in rows)
                    tables[pair.Key.Name] = new JsonArray(pair.Value.Select(e =>
                    {
                        var row = new JsonObject();
                        foreach (var column in Columns(pair.Key))
                            row[column.Name] = JsonSerializer.SerializeToNode(Read(column, e), TypeOf(column));
                        return (JsonNode)row;
                    }).ToArray());
                Write();
            }
        }

        internal void Write()
        {
            File.WriteAllText(file, Data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Phone.Data.Linq
{
    using System.Data.Linq;

    public static class Extensions
    {
        public static DatabaseSchemaUpdater CreateDatabaseSchemaUpdater(this DataContext dataContext)
        {
            return new DatabaseSchemaUpdater(dataContext);
        }
    }

    /// <summary>
    /// Keeps the schema version in the database file; an added column is written, empty, into each row.
    /// </summary>
    public sealed class DatabaseSchemaUpdater
    {
        readonly DataContext context;
        readonly List<Action> steps = new List<Action>();

        internal DatabaseSchemaUpdater(DataContext context)
        {
            this.context = context;
            DatabaseSchemaVersion = (int)context.Data["Version"];
        }

        public int DatabaseSchemaVersion { get; set; }

        public void AddColumn<T>(string columnPropertyName)
        {
            steps.Add(() =>
            {
                foreach (var row in context.Data["Tables"][typeof(T).Name] as JsonArray ?? new JsonArray())
                    if (!row.AsObject().ContainsKey(columnPropertyName))
                        row[columnPropertyName] = null;
            });
        }

        public void Execute()
        {
            foreach (var step in steps)
                step();
            context.Data["Version"] = DatabaseSchemaVersion;
            context.Write();
        }
    }
}
