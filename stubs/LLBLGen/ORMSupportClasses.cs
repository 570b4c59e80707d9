/*
 * Stand-in for the LLBLGen Pro runtime (SD.LLBLGen.Pro.ORMSupportClasses), which NuGet does not
 * serve, and for SQL Server, which can't run here. Entities keep their field values, changed flags
 * and stored values as the runtime does; the adapter hands the work on to EF Core over an in-memory
 * SQLite database named after the Initial Catalog of the registered connection string, with one
 * connection kept open for the process and the tables created from the entity classes on first use.
 * Saves insert a new entity or update its changed fields; related entities are not saved with it.
 * Resultset caching belongs to SQL Server and the real runtime: CacheController and ResultsetCache
 * pass through, and every query reads the database. Only the members that the project calls.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public interface IEntityField2
    {
        string Name { get; }
        Type DataType { get; }
        bool IsPrimaryKey { get; }
        object CurrentValue { get; }
        object DbValue { get; }
        bool IsChanged { get; }
    }

    public class EntityField2(string name, Type dataType, bool isPrimaryKey) : IEntityField2
    {
        public string Name { get; } = name;
        public Type DataType { get; } = dataType;
        public bool IsPrimaryKey { get; } = isPrimaryKey;
        public object CurrentValue { get; internal set; }
        public object DbValue { get; internal set; }
        public bool IsChanged { get; internal set; }
    }

    public interface IEntityFields2 : IEnumerable<IEntityField2>
    {
        List<IEntityField2> PrimaryKeyFields { get; }
    }

    class EntityFields2(EntityField2[] fields) : IEntityFields2
    {
        public List<IEntityField2> PrimaryKeyFields => fields.Where(f => f.IsPrimaryKey).ToList<IEntityField2>();
        public EntityField2 this[string name] => Array.Find(fields, f => f.Name == name);
        public IEnumerator<IEntityField2> GetEnumerator() => ((IEnumerable<IEntityField2>)fields).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IEntity2
    {
        string LLBLGenProEntityName { get; }
        IEntityFields2 Fields { get; }
        bool IsNew { get; }
    }

    public abstract class EntityCore<TFields>
    {
        /// <summary>Saved entities are always marked as fetched here, whatever this says.</summary>
        public static bool MarkSavedEntitiesAsFetched { get; set; }
    }

    /// <summary>
    /// An entity's fields are its public settable properties that are not related entities; a
    /// property marked [Key] is a primary key field. Properties read and write their field.
    /// </summary>
    public abstract class EntityBase2 : EntityCore<IEntityFields2>, IEntity2
    {
        static readonly ConcurrentDictionary<Type, PropertyInfo[]> FieldProperties = new();
        readonly EntityFields2 _fields;
        bool _isNew = true;

        protected EntityBase2()
        {
            var properties = FieldProperties.GetOrAdd(GetType(), type => type.GetProperties()
                .Where(p => p.SetMethod?.IsPublic == true && !typeof(IEntity2).IsAssignableFrom(p.PropertyType)).ToArray());
            _fields = new EntityFields2(properties.Select(p => new EntityField2(p.Name, p.PropertyType, p.IsDefined(typeof(KeyAttribute)))).ToArray());
        }

        public virtual string LLBLGenProEntityName => GetType().Name;
        public IEntityFields2 Fields => _fields;
        public bool IsNew => _isNew;
        public bool IsDirty => _fields.Any(f => f.IsChanged);

        protected T GetValue<T>([CallerMemberName] string fieldName = null) => _fields[fieldName].CurrentValue is T value ? value : default;

        protected void SetValue(object value, [CallerMemberName] string fieldName = null)
        {
            var field = _fields[fieldName];
            if (Equals(field.CurrentValue, value)) return;
            field.CurrentValue = value;
            field.IsChanged = true;
        }

        public bool SetNewFieldValue(string fieldName, object value)
        {
            SetValue(value, fieldName);
            return true;
        }

        internal void MarkAsFetched()
        {
            _isNew = false;
            foreach (EntityField2 field in _fields)
            {
                field.DbValue = field.CurrentValue;
                field.IsChanged = false;
            }
        }
    }

    public abstract class EntityCollectionBase2<TEntity> : List<TEntity> where TEntity : EntityBase2
    {
    }

    public interface IActionQuery
    {
    }

    public class FieldCompareValuePredicate(IEntityField2 field, object value)
    {
        public IEntityField2 Field { get; } = field;
        public object Value { get; } = value;
    }

    public static class EqualOpPredicateProducers
    {
        public static FieldCompareValuePredicate Equal(this IEntityField2 field, object value) => new(field, value);
    }

    public class RelationPredicateBucket(FieldCompareValuePredicate filter)
    {
        public FieldCompareValuePredicate PredicateExpression { get; } = filter;
    }

    public class ResultsetCache
    {
    }

    /// <summary>Pass-through: nothing is cached, so there is nothing to purge.</summary>
    public static class CacheController
    {
        public static void RegisterCache(string connectionString, ResultsetCache cache) { }
        public static void PurgeResultsets(string tag) { }
    }

    public static class RuntimeConfiguration
    {
        static readonly ConcurrentDictionary<string, string> ConnectionStrings = new();

        public static void AddConnectionString(string key, string connectionString) => ConnectionStrings[key] = connectionString;

        public static string GetConnectionString(string key) => ConnectionStrings.GetValueOrDefault(key);

        public static void ConfigureDQE<TConfiguration>(Action<TConfiguration> configure) where TConfiguration : new() => configure(new TConfiguration());
    }

    public abstract class DataAccessAdapterBase : IDisposable
    {
        static readonly Dictionary<string, SqliteConnection> KeptOpen = new();
        readonly string _database;
        EntityContext _queryContext;

        protected DataAccessAdapterBase(string connectionString)
        {
            var catalog = new DbConnectionStringBuilder { ConnectionString = connectionString }["Initial Catalog"];
            _database = $"Data Source={catalog};Mode=Memory;Cache=Shared";
        }

        public int CommandTimeOut { get; set; } = 30;

        internal DbContext QueryContext => _queryContext ??= NewContext();

        EntityContext NewContext()
        {
            var adapterType = GetType();
            while (adapterType.BaseType != typeof(DataAccessAdapterBase)) adapterType = adapterType.BaseType;
            var context = new EntityContext(_database, adapterType.Assembly);
            context.Database.SetCommandTimeout(CommandTimeOut);
            lock (KeptOpen)
            {
                if (!KeptOpen.ContainsKey(_database))
                {
                    KeptOpen[_database] = new SqliteConnection(_database);
                    KeptOpen[_database].Open();
                    context.Database.EnsureCreated();
                }
            }
            return context;
        }

        public bool SaveEntity(IEntity2 entityToSave, bool refetchAfterSave = false, bool recurse = true)
        {
            var entity = (EntityBase2)entityToSave;
            if (!entity.IsNew && !entity.IsDirty) return true;
            using var context = NewContext();
            var entry = context.Entry((object)entity);
            entry.State = entity.IsNew ? EntityState.Added : EntityState.Unchanged;
            if (!entity.IsNew)
                foreach (var field in entity.Fields.Where(f => f.IsChanged)) entry.Property(field.Name).IsModified = true;
            context.SaveChanges();
            OnSaveEntityComplete(null, entity);
            if (refetchAfterSave) entry.Reload();
            entity.MarkAsFetched();
            return true;
        }

        public Task<bool> SaveEntityAsync(IEntity2 entityToSave, bool refetchAfterSave = false) => Task.FromResult(SaveEntity(entityToSave, refetchAfterSave, true));

        public bool DeleteEntity(IEntity2 entityToDelete)
        {
            using var context = NewContext();
            context.Entry((object)entityToDelete).State = EntityState.Deleted;
            context.SaveChanges();
            OnDeleteEntityComplete(null, entityToDelete);
            return true;
        }

        public Task<bool> DeleteEntityAsync(IEntity2 entityToDelete) => Task.FromResult(DeleteEntity(entityToDelete));

        public Task<int> DeleteEntityCollectionAsync(IEnumerable<IEntity2> collectionToDelete) => Task.FromResult(collectionToDelete.Count(DeleteEntity));

        public Task<int> DeleteEntitiesDirectlyAsync(Type typeOfEntity, RelationPredicateBucket filterBucket)
        {
            OnDeleteEntitiesDirectly(null);
            using var context = NewContext();
            var table = context.Model.FindEntityType(typeOfEntity).GetTableName();
            var filter = filterBucket.PredicateExpression;
            return Task.FromResult(context.Database.ExecuteSqlRaw($"DELETE FROM \"{table}\" WHERE \"{filter.Field.Name}\" = {{0}}", filter.Value));
        }

        public Task<int> ExecuteSQLAsync(string sqlQuery) => ExecuteSQLAsync(CancellationToken.None, sqlQuery);

        public async Task<int> ExecuteSQLAsync(CancellationToken cancellationToken, string sqlQuery)
        {
            using var context = NewContext();
            return await context.Database.ExecuteSqlRawAsync(sqlQuery, cancellationToken);
        }

        public async Task<List<T>> FetchQueryAsync<T>(string sqlQuery)
        {
            using var context = NewContext();
            return await context.Database.SqlQueryRaw<T>(sqlQuery).ToListAsync();
        }

        /// <summary>Called after the save query ran and before the entity is marked as fetched.</summary>
        protected virtual void OnSaveEntityComplete(IActionQuery saveQuery, IEntity2 entityToSave) { }

        /// <summary>Called after the delete query ran.</summary>
        protected virtual void OnDeleteEntityComplete(IActionQuery deleteQuery, IEntity2 entityToDelete) { }

        /// <summary>Called before a direct delete runs.</summary>
        protected virtual void OnDeleteEntitiesDirectly(IActionQuery deleteQuery) { }

        protected virtual void OnUpdateEntitiesDirectly(IActionQuery updateQuery) { }

        public void Dispose() => _queryContext?.Dispose();
    }

    /// <summary>The EF Core model of every entity class in the assembly of the adapter.</summary>
    class EntityContext : DbContext
    {
        static readonly FetchedMarker Marker = new();
        readonly string _database;
        readonly Assembly _entities;

        public EntityContext(string database, Assembly entities)
        {
            _database = database;
            _entities = entities;
            ChangeTracker.AutoDetectChangesEnabled = false;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseSqlite(_database)
            .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking).AddInterceptors(Marker);

        protected override void OnModelCreating(ModelBuilder model)
        {
            foreach (var type in _entities.GetTypes().Where(t => t.IsSubclassOf(typeof(EntityBase2)) && !t.IsAbstract)) model.Entity(type);
        }

        /// <summary>Marks each entity that a query reads as fetched: not new, its fields clean.</summary>
        class FetchedMarker : IMaterializationInterceptor
        {
            public object InitializedInstance(MaterializationInterceptionData data, object instance)
            {
                (instance as EntityBase2)?.MarkAsFetched();
                return instance;
            }
        }
    }
}
