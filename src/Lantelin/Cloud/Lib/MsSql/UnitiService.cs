/*
 * Wraps generic LLBLGen entity access in Result objects and announces writes to listeners. Each
 * method opens its own DataAccessAdapter, builds a LINQ query from LinqMetaData, applies the
 * optional filter, prefetch path and paging in a fixed order, and materializes the result before
 * the adapter is disposed. Query and write methods catch exceptions, log them and return an
 * UnexpectedResult, while the raw-SQL and diagnostics methods let exceptions reach the caller.
 * After a successful save or delete, the change is published on an MQTT topic and through
 * CloudRealTime.Ably, and cached resultsets for that entity type are purged.
 */
using CloudDAL.Adapter54.DatabaseSpecific;
using CloudDAL.Adapter54.EntityClasses;
using CloudDAL.Adapter54.HelperClasses;
using CloudDAL.Adapter54.Linq;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System.Linq.Expressions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CloudDAL.Adapter54;
using FluentValidation.Results;
using FluentValidation;
using CloudDTO.Admin;
using SD.LLBLGen.Pro.LinqSupportClasses;
using Lantelin.Cloud.Core.Results;
using Lantelin.Cloud.Lib.Mqtt;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Lantelin.Cloud.Lib.MsSql
{
    /// <summary>
    /// Holds no database connection between calls: every method creates and disposes its own
    /// adapter, so calls share only the logger and the MQTT client.
    /// </summary>
    public class UnitiService
    {
        /// <summary>
        /// Uses the class's full type name as the log category, as set in the constructor.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Receives the Add, Update and Delete notifications built by the save and delete methods.
        /// </summary>
        private readonly MqttClientService _mqttClientService;

        /// <summary>
        /// Forms the first segment of every published topic, for example "Entity/Update/FooEntity"
        /// for an update of a type named FooEntity.
        /// </summary>
        private string MqttPrefix => "Entity";

        public UnitiService(ILoggerFactory logger, MqttClientService mqttClientService)
        {

            _logger = logger.CreateLogger(this.GetType().FullName);
            _mqttClientService = mqttClientService;
        }


        /// <summary>
        /// OrderBy is applied before Skip and Take, so paging runs over the sorted rows: Skip = 20
        /// and MaxCount = 10 return the 21st to 30th rows in that order. Descending has no effect
        /// when OrderBy is null.
        /// </summary>
        public async Task<Result<List<T>>> GetAllOrderBy<T>(Expression<Func<T, object>> OrderBy, Expression<Func<T, bool>> predicate = null,
            Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null, int? MaxCount = null, int? Skip = null, bool Descending = false) where T : CommonEntityBase
        {
            try
            {
                List<T> Entities = null;

                using (var adapter = new DataAccessAdapter())
                {
                    // Sets the SQL command timeout in seconds; the same 240 is used by most
                    // methods here.
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    // The NOLOCK table hint lets the read run without taking shared locks, so it
                    // can see rows from transactions that are not yet committed.
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);

                    if (withpath != null)
                        q = q.WithPath(withpath);

                    if (!Descending && OrderBy != null)
                        q = q.OrderBy(OrderBy);
                    else if (Descending && OrderBy != null)
                        q = q.OrderByDescending(OrderBy);

                    if (Skip != null)
                        q = q.Skip(Skip.Value);

                    if (MaxCount != null)
                        q = q.Take(MaxCount.Value);

                    // The list is materialized inside the using block because the query needs the
                    // open adapter to run.
                    Entities = await q.ToListAsync();
                }

                return new SuccessResult<List<T>>(Entities);
            }
            catch (Exception ex)
            {
                // Any failure, including a bad predicate that cannot be translated to SQL, ends up
                // here and is returned as an UnexpectedResult carrying only the exception message.
                _logger.LogError(ex, "Failed in GetAll() of type: " + typeof(T).Name);
                return new UnexpectedResult<List<T>>(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as GetAll, with the field specifications passed to IncludeFields so that only
        /// the listed fields are fetched for each entity.
        /// </summary>
        public async Task<Result<List<T>>> GetAllInclude<T>(Expression<Func<T, bool>> predicate = null, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null,
            int? MaxCount = null, int? Skip = null, params Expression<Func<T, object>>[] fieldSpecifications) where T : CommonEntityBase
        {
            try
            {

                List<T> Entities = null;

                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);

                    if (withpath != null)
                        q = q.WithPath(withpath);

                    if (Skip != null)
                        q = q.Skip(Skip.Value);

                    if (MaxCount != null)
                        q = q.Take(MaxCount.Value);

                    // When the method is called without field arguments, params supplies an empty
                    // array rather than null, so this branch still runs.
                    if (fieldSpecifications != null)
                    {
                        q = q.IncludeFields(fieldSpecifications);
                    }

                    Entities = await q.ToListAsync();
                }

                return new SuccessResult<List<T>>(Entities);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in GetAll() of type: " + typeof(T).Name);
                return new UnexpectedResult<List<T>>(ex.Message);
            }
        }


        /// <summary>
        /// Filter, then prefetch path, then Skip, then Take; no ordering is applied here, so use
        /// GetAllOrderBy when the page boundaries must follow a sort.
        /// </summary>
        public async Task<Result<List<T>>> GetAll<T>(Expression<Func<T, bool>> predicate = null, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null,
            int? MaxCount = null, int? Skip = null, params Expression<Func<T, object>>[] fieldSpecifications) where T : CommonEntityBase
        {
            try
            {

                List<T> Entities = null;

                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);

                    if (withpath != null)
                        q = q.WithPath(withpath);


                    if (Skip != null)
                        q = q.Skip(Skip.Value);

                    if (MaxCount != null)
                        q = q.Take(MaxCount.Value);



                    // With no predicate and no MaxCount, every row of the entity's table is loaded
                    // into memory.
                    Entities = await q.ToListAsync();
                }

                return new SuccessResult<List<T>>(Entities);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in GetAll() of type: " + typeof(T).Name);
                return new UnexpectedResult<List<T>>(ex.Message);
            }
        }



        /// <summary>
        /// Blocking counterpart of GetAll without paging; ToList runs the query on the calling
        /// thread.
        /// </summary>
        public Result<List<T>> GetAllSync<T>(Expression<Func<T, bool>> predicate = null, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null) where T : CommonEntityBase
        {
            try
            {

                List<T> Entities = null;

                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);

                    if (withpath != null)
                        q = q.WithPath(withpath);

                    Entities = q.ToList();
                }

                return new SuccessResult<List<T>>(Entities);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in GetAll() of type: " + typeof(T).Name);
                return new UnexpectedResult<List<T>>(ex.Message);
            }
        }

        /// <summary>
        /// Returns the first matching entity, or a SuccessResult holding null when nothing matches,
        /// so callers must check the value and not only the result type.
        /// </summary>
        public async Task<Result<T>> Get<T>(Expression<Func<T, bool>> predicate = null, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null) where T : CommonEntityBase
        {
            try
            {
                T Entity;
                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);

                    if (withpath != null)
                        q = q.WithPath(withpath);

                    // With no predicate this returns whichever row the database yields first,
                    // since no order is specified.
                    Entity = await q.FirstOrDefaultAsync();
                }

                return new SuccessResult<T>(Entity);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in Get() of type: " + typeof(T).Name);
                return new UnexpectedResult<T>(ex.Message);
            }

        }

        /// <summary>
        /// Runs an existence check in the database; with no predicate it reports whether the table
        /// has any rows.
        /// </summary>
        public async Task<Result<bool>> Any<T>(Expression<Func<T, bool>> predicate = null) where T : CommonEntityBase
        {
            try
            {
                bool result;
                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);
                    result = await q.AnyAsync();
                }

                return new SuccessResult<bool>(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in Any() of type: " + typeof(T).Name);
                return new UnexpectedResult<bool>(ex.Message);
            }

        }

        /// <summary>
        /// Counts the matching rows on the server; a null predicate counts the whole table.
        /// </summary>
        public async Task<Result<int>> Count<T>(Expression<Func<T, bool>> predicate = null) where T : CommonEntityBase
        {
            try
            {
                int result;
                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);
                    result = await q.CountAsync();
                }

                return new SuccessResult<int>(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in Count() of type: " + typeof(T).Name);
                return new UnexpectedResult<int>(ex.Message);
            }
        }

        /// <summary>
        /// The selector picks the column whose maximum is computed in SQL over the rows left by the
        /// predicate.
        /// </summary>
        public async Task<Result<TResult>> GetMax<T, TResult>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TResult>> selector = null) where T : CommonEntityBase
        {
            try
            {
                TResult result;
                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);
                    result = await q.MaxAsync(selector);
                }

                return new SuccessResult<TResult>(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in GetMax() of type: " + typeof(T).Name);
                return new UnexpectedResult<TResult>(ex.Message);
            }
        }

        /// <summary>
        /// Sums the selected column on the server over the filtered rows and returns it as a
        /// double.
        /// </summary>
        public async Task<Result<double>> GetSum<T>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, double>> selector = null) where T : CommonEntityBase
        {
            try
            {
                double result;
                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        q = q.Where(predicate);
                    result = await q.SumAsync(selector);
                }

                return new SuccessResult<double>(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in GetMax() of type: " + typeof(T).Name);
                return new UnexpectedResult<double>(ex.Message);
            }
        }

        /// <summary>
        /// Convenience overload that saves with publishing on, no refresh and auditing attributed
        /// to ChangedBy.
        /// </summary>
        public async Task<Result<T>> Save<T>(T item, string ChangedBy) where T : CommonEntityBase
        {
            return await Save<T>(item, true, false, true, ChangedBy);
        }

        /// <summary>
        /// A null item is rejected before any adapter is created. With WithAudit the save goes
        /// through AuditDataAdapter with ChangedBy as the author; otherwise a plain
        /// DataAccessAdapter is used.
        /// </summary>
        public async Task<Result<T>> Save<T>(T item, bool PublishChange = true, bool refreshAfterSave = false, bool WithAudit = true, string ChangedBy = "System") where T : CommonEntityBase
        {
            try
            {

                if (item == null)
                    return new InvalidResult<T>("Nothing to save");

                using (var adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;

                    // The mode must be decided before saving, because a successful save clears the
                    // entity's IsNew flag.
                    var EntityMode = "Add";
                    if(!item.IsNew)
                        EntityMode = "Update";
                    
                    // Only the first primary key field is used to identify the row in
                    // notifications, so a composite key is reported by its first part alone.
                    var field = item.Fields.PrimaryKeyFields.FirstOrDefault();

                   
                    // refreshAfterSave asks the adapter to re-fetch the entity after saving so
                    // that database-generated values are loaded back into it.
                    bool success = await adapter.SaveEntityAsync(item, refreshAfterSave).ConfigureAwait(false);
                    // A false result returns early, so nothing is published and the cache is left
                    // untouched.
                    if (!success)
                        return new UnexpectedResult<T>("Not saved");

                    // Notifications are sent only for entities whose first key field is an int;
                    // for other key types the save still succeeds and the cache is still purged,
                    // but nothing is published.
                    if (PublishChange)
                    {
                        if (field.DataType == typeof(int))
                        {
                            // The key value is read after the save, so for a new row it holds
                            // whatever value the save left on the key field. The returned task is
                            // not awaited, so execution moves straight on to the Ably publish.
                            _mqttClientService.PublishAsync($"{MqttPrefix}/{EntityMode}/{typeof(T).Name}",
                            JsonSerializer.Serialize(new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = (int)field.CurrentValue,
                                FieldId = field.Name,
                                Action = EntityMode
                            }));

                            // Sends the same payload to CloudRealTime.Ably, using the entity type
                            // name and the raw key value as the first two arguments.
                            CloudRealTime.Ably.Publish(typeof(T).Name, field.CurrentValue, new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = (int)field.CurrentValue,
                                FieldId = field.Name,
                                Action = EntityMode
                            });
                        }
                    }

                }

                // Purging by type name drops every cached resultset for this entity type, not just
                // those holding the saved row.
                CacheController.PurgeResultsets(typeof(T).Name);

                return new SuccessResult<T>(item);
            }
            catch (Exception ex)
            {
                // The message names Save for both the async and sync paths, so the log does not
                // show which one failed.
                _logger.LogError(ex, "Failed in Save() of type: " + typeof(T).Name);
                return new UnexpectedResult<T>(ex.Message);
            }
        }

        /// <summary>
        /// Blocking twin of Save with the same order of steps: mode detection, save, int-key
        /// notifications, then cache purge.
        /// </summary>
        public Result<T> SaveSync<T>(T item, bool PublishChange = true, bool refreshAfterSave = false, bool WithAudit = true, string ChangedBy = "System") where T : CommonEntityBase
        {
            try
            {

                if (item == null)
                    return new InvalidResult<T>("Nothing to save");

                using (var adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;

                    var EntityMode = "Add";
                    if (!item.IsNew)
                        EntityMode = "Update";

                    var field = item.Fields.PrimaryKeyFields.FirstOrDefault();

                    // SaveEntity blocks until the database write completes.
                    bool success = adapter.SaveEntity(item, refreshAfterSave);
                    if (!success)
                        return new UnexpectedResult<T>("Not saved");

                    if (PublishChange)
                    {
                        if (field.DataType == typeof(int))
                        {
                            // PublishAsync is started but not awaited here either, so this
                            // synchronous method can return before the MQTT message is sent.
                            _mqttClientService.PublishAsync($"{MqttPrefix}/{EntityMode}/{typeof(T).Name}",
                            JsonSerializer.Serialize(new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = (int)field.CurrentValue,
                                FieldId = field.Name,
                                Action = EntityMode
                            }));

                            CloudRealTime.Ably.Publish(typeof(T).Name, field.CurrentValue, new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = (int)field.CurrentValue,
                                FieldId = field.Name,
                                Action = EntityMode
                            });
                        }
                    }

                }

                CacheController.PurgeResultsets(typeof(T).Name);

                return new SuccessResult<T>(item);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in Save() of type: " + typeof(T).Name);
                return new UnexpectedResult<T>(ex.Message);
            }
        }

        /// <summary>
        /// Builds a TRUNCATE statement from the two names. The schema goes inside square brackets
        /// with any "]" doubled, and the table goes inside double quotes with any '"' doubled.
        /// Errors are not caught, so they reach the caller.
        /// </summary>
        public async Task<Result<int>> Truncate(string schema, string tableToTruncate)
        {
            using (var adapter = new DataAccessAdapter())
            {
                var safeSchema = schema?.Replace("]", "]]");
                var safeTable = tableToTruncate?.Replace("\"", "\"\"");
                // TRUNCATE removes all rows without logging each one, so the reported row count is
                // not a count of removed rows.
                int rowsAffected = await adapter.ExecuteSQLAsync($"TRUNCATE table [{safeSchema}].\"{safeTable}\";");
                return new SuccessResult<int>(rowsAffected);
            }
        }

        /// <summary>
        /// Forwards to the token-taking overload with CancellationToken.None, so the statement
        /// cannot be cancelled from outside.
        /// </summary>
        public Task<Result<int>> ExecuteSQLAsync(string sqlQuery, int CommandTimeOut = 240) => ExecuteSQLAsync(CancellationToken.None, sqlQuery, CommandTimeOut);

        /// <summary>
        /// Runs arbitrary SQL text as given, with the caller's timeout in seconds, and returns the
        /// affected-row count. There is no try/catch here, so database errors propagate.
        /// </summary>
        public async Task<Result<int>> ExecuteSQLAsync(CancellationToken token, string sqlQuery, int CommandTimeOut = 240)
        {
            using (var adapter = new DataAccessAdapter())
            {
                adapter.CommandTimeOut = CommandTimeOut;
                int rowsAffected = await adapter.ExecuteSQLAsync(token, sqlQuery);
                return new SuccessResult<int>(rowsAffected);
            }
        }


        /// <summary>
        /// The property names match the selected column names, which is how FetchQueryAsync maps
        /// each row onto this class.
        /// </summary>
        public class db_resource
        {
            public decimal avg_cpu_percent { get; set; }
            public decimal avg_data_io_percent { get; set; }
            public decimal avg_log_write_percent { get; set; }
        }

        /// <summary>
        /// Reads the resource usage view and wraps the first row returned; the query has no ORDER
        /// BY, so which sample comes first is left to the server.
        /// </summary>
        public async Task<Result<db_resource>> GetResourceAsync()
        {
            using (var adapter = new DataAccessAdapter())
            {
                var results = await adapter.FetchQueryAsync<db_resource>(@"SELECT avg_cpu_percent,avg_data_io_percent,avg_log_write_percent FROM sys.dm_db_resource_stats");
                return new SuccessResult<db_resource>(results.FirstOrDefault());
            }
        }

        /// <summary>
        /// Reports the highest of the three averaged percentages as a single figure, so the most
        /// loaded resource decides the value.
        /// </summary>
        public async Task<Result<decimal>> GetDTUAsync()
        {
            using (var adapter = new DataAccessAdapter())
            {
                var results = await adapter.FetchQueryAsync<db_resource>(@"SELECT avg_cpu_percent,avg_data_io_percent,avg_log_write_percent FROM sys.dm_db_resource_stats");
                
                var res = results.FirstOrDefault();

                // Example: data IO 12.5, log write 3 and CPU 40 give 40.
                decimal DTU = new decimal[]{ res.avg_data_io_percent,res.avg_log_write_percent, res.avg_cpu_percent}.Max();

                return new SuccessResult<decimal>(DTU);
            }
        }


        /// <summary>
        /// Rows produced by GetFragmentationAsync; the property names match the aliases in its
        /// query.
        /// </summary>
        public class fragmentation
        {
            public string Table { get; set; }
            public string Index { get; set; }
            public double PercentFragment { get; set; }
            public long NumPages { get; set; }

        }

        /// <summary>
        /// Lists indexes in the current database whose average fragmentation is above 30 percent,
        /// most fragmented first. The result is returned as a plain list and not wrapped in a
        /// Result.
        /// </summary>
        public async Task<List<fragmentation>> GetFragmentationAsync()
        {
            using (var adapter = new DataAccessAdapter())
            {
                // One hour in seconds, because the physical-stats scan reads index pages across
                // the whole database.
                adapter.CommandTimeOut = 3600;
                // 'LIMITED' is the fastest scan mode of dm_db_index_physical_stats, and index_id
                // <> 0 leaves heaps out because they have no index. The join to sysindexes
                // supplies the index name.
                var results = await adapter.FetchQueryAsync<fragmentation>(@"SELECT object_name(object_id) AS 'Table', b.Name as 'Index', avg_fragmentation_in_percent AS PercentFragment, page_count AS NumPages FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL , 'LIMITED') A JOIN sys.sysindexes B ON B.id=a.object_id and b.indid=a.index_id WHERE avg_fragmentation_in_percent > 30 and index_id<>0 ORDER BY PercentFragment desc");
                return new List<fragmentation>(results);
            }
        }

        /// <summary>
        /// Deletes the given entity, which needs its primary key set, then publishes the deletion
        /// and purges the type's cache. A null item returns NotFoundCommand without touching the
        /// database.
        /// </summary>
        public async Task<Result<T>> Delete<T>(T item, bool PublishChange = true, bool WithAudit = true, string ChangedBy = "System") where T : CommonEntityBase, new()
        {
            try
            {

                using (var adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {

                    if (item != null)
                    {
                        // The key field is captured before the delete so that its value can still
                        // be reported afterwards.
                        var field = item.Fields.PrimaryKeyFields.FirstOrDefault();

                        await adapter.DeleteEntityAsync(item).ConfigureAwait(false);

                        if (PublishChange)
                        {
                            // Unlike Save, deletions are published for any key type: a non-int key
                            // is reported with Id -1, while Ably still receives the raw key value
                            // as its second argument.
                            _mqttClientService.PublishAsync($"{MqttPrefix}/Delete/{typeof(T).Name}",
                            JsonSerializer.Serialize(new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = field.CurrentValue as int? ?? -1,
                                FieldId = field.Name,
                                Action = "Delete"
                            }));

                            CloudRealTime.Ably.Publish(typeof(T).Name, field.CurrentValue, new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = field.CurrentValue as int? ?? -1,
                                FieldId = field.Name,
                                Action = "Delete"
                            });
                        }
                    }
                    else
                        return new NotFoundCommand<T>();
                }

                CacheController.PurgeResultsets(typeof(T).Name);

                // A SuccessCommand is returned in place of the entity, which no longer exists.
                return new SuccessCommand<T>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in Delete<T>(T item) of type: " + typeof(T).Name);
                return new UnexpectedResult<T>(ex.Message);
            }
        }

        /// <summary>
        /// Loads the first entity matching the predicate and deletes that one only. With a null
        /// predicate, the first row the database returns is the one deleted.
        /// </summary>
        public async Task<Result<T>> Delete<T>(Expression<Func<T, bool>> predicate = null, bool PublishChange = true, bool WithAudit = true, string ChangedBy = "System") where T : CommonEntityBase
        {
            try
            {

                using (var adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    // This read has no NOLOCK hint, unlike the Get methods, so it runs with the
                    // normal locking.
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable();

                    if (predicate != null)
                        q = q.Where(predicate);


                    // The entity is fetched through the same adapter that then deletes it, so
                    // auditing sees the loaded entity.
                    var item = await q.FirstOrDefaultAsync();

                    if (item != null)
                    {
                        var field = item.Fields.PrimaryKeyFields.FirstOrDefault();
                        await adapter.DeleteEntityAsync(item).ConfigureAwait(false);

                        // The notification payload is the same as in the item overload: the Id
                        // falls back to -1 when the key is not an int.
                        if (PublishChange)
                        {
                            _mqttClientService.PublishAsync($"{MqttPrefix}/Delete/{typeof(T).Name}",
                            JsonSerializer.Serialize(new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = field.CurrentValue as int? ?? -1,
                                FieldId = field.Name,
                                Action = "Delete"
                            }));

                            CloudRealTime.Ably.Publish(typeof(T).Name, field.CurrentValue, new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                            {
                                Id = field.CurrentValue as int? ?? -1,
                                FieldId = field.Name,
                                Action = "Delete"
                            });
                        }
                    }
                    else
                        return new NotFoundCommand<T>();
                }

                CacheController.PurgeResultsets(typeof(T).Name);

                return new SuccessCommand<T>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in Delete<T>(Expression) of type: " + typeof(T).Name);
                return new UnexpectedResult<T>(ex.Message);
            }
        }


        /// <summary>
        /// Fetches every match into an EntityCollection, deletes the collection through the
        /// adapter, then publishes one Delete notification per entity.
        /// </summary>
        public async Task<Result<T>> DeleteAll<T>(Expression<Func<T, bool>> predicate = null, bool PublishChange = true, bool WithAudit = true, string ChangedBy = "System") where T : CommonEntityBase
        {
            try
            {
                using (var adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    var q = metaData.GetQueryableForEntity<T>().AsQueryable();

                    if (predicate != null)
                        q = q.Where(predicate);

                    // ExecuteAsync materializes the query as an EntityCollection so the whole set
                    // can be passed to DeleteEntityCollectionAsync.
                    var item = await q.ExecuteAsync<EntityCollection<T>>();

                    // When nothing matches, the collection is empty rather than null, so the
                    // method reports success, publishes nothing and still purges the cache.
                    if (item != null)
                    {

                        await adapter.DeleteEntityCollectionAsync(item).ConfigureAwait(false);

                        if (PublishChange)
                        {
                            // Messages go out only after the whole collection has been deleted,
                            // one MQTT and one Ably message per removed entity.
                            foreach (var entity in item)
                            {
                                var field = entity.Fields.PrimaryKeyFields.FirstOrDefault();
                                _mqttClientService.PublishAsync($"{MqttPrefix}/Delete/{typeof(T).Name}",
                                JsonSerializer.Serialize(new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                                {
                                    Id = field.CurrentValue as int? ?? -1,
                                    FieldId = field.Name,
                                    Action = "Delete"
                                }));

                                CloudRealTime.Ably.Publish(typeof(T).Name, field.CurrentValue, new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                                {
                                    Id = field.CurrentValue as int? ?? -1,
                                    FieldId = field.Name,
                                    Action = "Delete"
                                });
                            }
                        }
                    }
                    else
                        return new NotFoundCommand<T>();
                }

                // The cache is purged once per call, however many entities were removed.
                CacheController.PurgeResultsets(typeof(T).Name);


                return new SuccessCommand<T>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed in Delete<T>(Expression) of type: " + typeof(T).Name);
                return new UnexpectedResult<T>(ex.Message);
            }
        }
    }
}
