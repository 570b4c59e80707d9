/*
 * Provides generic read, save and delete helpers for LLBLGen entities, each opening and disposing
 * its own DataAccessAdapter for a single operation. When auditing is requested, an
 * AuditDataAdapter that records ChangedBy is used instead. Reads build a query for the entity type
 * with a NOLOCK hint, then add the optional filter and prefetch path before running it. Writes
 * save or delete, optionally publish a change message through CloudRealTime.Ably keyed by type
 * name and primary key, and then purge LLBLGen's cached resultsets for that type name. Every
 * method catches exceptions, logs the message and returns an UnexpectedResult instead of throwing.
 */
using CloudDAL.Adapter54.DatabaseSpecific;
using CloudDTO.Admin;
using CloudDAL.Adapter54.EntityClasses;
using CloudDAL.Adapter54.HelperClasses;
using Lantelin.Cloud.Core.Results;
using SD.LLBLGen.Pro.ORMSupportClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CloudDAL.Adapter54.Linq;
using SD.LLBLGen.Pro.LinqSupportClasses;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using System.Transactions;
using System.Text.Json;
using Lantelin.Cloud.Lib.Mqtt;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Lantelin.Cloud.Lib.MsSql
{
    public static class UnitiModule
    {
        /// <summary>
        /// Created once per process from the shared ApplicationLogging factory under the
        /// "UnitiModule" category; it is the only state the helpers share.
        /// </summary>
        private static ILogger _logger { get; } = ApplicationLogging.LoggerFactory.CreateLogger("UnitiModule");

        //-------------------------------------------------------------------
        //------------------------------------------------------------------- SelectAll
        //-------------------------------------------------------------------
        public static async Task<Result<List<T>>> GetAll<T>(Expression<Func<T, bool>> predicate = null, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null)
            where T : CommonEntityBase
        {
            List<T> res = null;
            try
            {
                using (var adapter = new DataAccessAdapter())
                {
                    // The command timeout is in seconds, so 240 allows a query to run for four
                    // minutes before it fails into the catch below.
                    adapter.CommandTimeOut = 240;

                    var metaData = new LinqMetaData(adapter);
                    // The query is only composed here and does not touch the database until it is
                    // materialized, so the filter and path added below become part of the single
                    // SQL statement.
                    IQueryable<T> query = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    // With no predicate, every row of the entity's table is returned.
                    if (predicate != null)
                        query = query.Where(predicate);

                    // The prefetch path loads related entities alongside the main rows, so callers
                    // can use those relations after the adapter is disposed.
                    if (withpath != null)
                        query = query.WithPath(withpath);

                    // The query is materialized inside the using block because the adapter's
                    // connection is closed once the block ends.
                    res = await query.ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                // Failures come back as a result value carrying the exception message, so callers
                // must check the result type rather than catch.
                return new UnexpectedResult<List<T>>(ex.Message);
            }

            return new SuccessResult<List<T>>(res);
        }


        /// <summary>
        /// Uses the same query pipeline as GetAll, but blocks the calling thread on ToList instead
        /// of awaiting.
        /// </summary>
        public static Result<List<T>> GetAllSync<T>(Expression<Func<T, bool>> predicate = null, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null)
            where T : CommonEntityBase
        {
            List<T> list = null;
            try
            {
                using (var adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    IQueryable<T> query = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        query = query.Where(predicate);

                    if (withpath != null)
                        query = query.WithPath(withpath);

                    list = query.ToList();



                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<List<T>>(ex.Message);
            }

            return new SuccessResult<List<T>>(list);
        }





        //-------------------------------------------------------------------
        //------------------------------------------------------------------- Select
        //-------------------------------------------------------------------
        public static async Task<Result<T>> Get<T>(Expression<Func<T, bool>> predicate = null, Func<IPathEdgeRootParser<T>, IPathEdgeRootParser<T>> withpath = null) where T : CommonEntityBase
        {
            T res = null;
            try
            {
                using (DataAccessAdapter adapter = new DataAccessAdapter())
                {
                    adapter.CommandTimeOut = 240;
                    var metaData = new LinqMetaData(adapter);
                    IQueryable<T> query = metaData.GetQueryableForEntity<T>().AsQueryable().WithHint("NOLOCK");

                    if (predicate != null)
                        query = query.Where(predicate);

                    if (withpath != null)
                        query = query.WithPath(withpath);

                    // Yields the first match, or null when nothing matches, and a no-match still
                    // returns a SuccessResult with a null value.
                    res = await query.FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                // Unlike GetAll, the failure result carries no message, so a caller sees only the
                // result type and a null value.
                return new UnexpectedResult<T>(null);
            }

            return new SuccessResult<T>(res);
        }




        //-------------------------------------------------------------------
        //------------------------------------------------------------------- SAVE
        //-------------------------------------------------------------------
        public static
            async Task<Result<T>> Save<T>(T item, bool PublishChange = true, bool refreshAfterSave = false, bool WithAudit = false, string ChangedBy = "System") where T : CommonEntityBase
        {
            try
            {
                // A null entity is rejected before any adapter or connection is created.
                if (item == null)
                    return new InvalidResult<T>("Nothing to save");

                using (DataAccessAdapter adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {
                    // The action is read before SaveEntityAsync runs, because a successful save
                    // marks the entity as no longer new.
                    string Action = "Add";
                    if (item.IsNew == false)
                        Action = "Update";

                    // Only the first primary key field is taken, so for a composite key the
                    // published message names just that one field.
                    IEntityField2 pkField = item.Fields.PrimaryKeyFields.FirstOrDefault();

                    await adapter.SaveEntityAsync(item, refreshAfterSave).ConfigureAwait(false);
                    
                    // The publish happens only after the save has completed, and it sends the
                    // entity type name as the name and the key value as the id.
                    if (PublishChange)
                        CloudRealTime.Ably.Publish(typeof(T).Name, pkField.CurrentValue, new CloudRealTimeMessage.EntityUpdateRealTimeMessage { Id = -1, FieldId = pkField.Name, Action = Action }, true, -1);
                }
                
                // The cache purge runs after the adapter is disposed and is skipped when the save
                // throws, because control jumps straight to the catch.
                CacheController.PurgeResultsets(typeof(T).Name);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<T>(null);
            }

            // Returns the same instance that was passed in, refreshed from the database only when
            // refreshAfterSave was true.
            return new SuccessResult<T>(item);
        }


        //-------------------------------------------------------------------
        //------------------------------------------------------------------- Delete
        //-------------------------------------------------------------------
        public static async Task<Result<T>> Delete<T>(int Id, bool PublishChange = true, bool WithAudit = false, string ChangedBy = "System") where T : CommonEntityBase, new()
        {
            try
            {
                using (DataAccessAdapter adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {
                    // A throwaway instance is created only to read the entity's primary key field
                    // definition.
                    IEntityField2 pkField = new T().Fields.PrimaryKeyFields.FirstOrDefault();

                    // The audit adapter refuses direct deletes, so an audited delete goes through the entity.
                    if (WithAudit)
                    {
                        // Builds an entity holding just the key; for example, Delete<X>(42) sets
                        // the key field to 42 and deletes that row through the audit adapter.
                        var item = new T();
                        item.SetNewFieldValue(pkField.Name, Id);
                        await adapter.DeleteEntityAsync(item).ConfigureAwait(false);
                    }
                    else
                        await adapter.DeleteEntitiesDirectlyAsync(typeof(T), new RelationPredicateBucket(
                            EqualOpPredicateProducers.Equal(pkField, Id))).ConfigureAwait(false);

                    // The change message is sent whether or not a row actually matched the id,
                    // because the delete count is not checked.
                    if (PublishChange)
                        CloudRealTime.Ably.Publish(typeof(T).Name, Id, new CloudRealTimeMessage.EntityUpdateRealTimeMessage { Id = -1, FieldId = pkField.Name, Action = "Delete" }, true, -1);

                }
                SD.LLBLGen.Pro.ORMSupportClasses.CacheController.PurgeResultsets(typeof(T).Name);


                // A successful delete returns a command result with no entity attached.
                return new SuccessCommand<T>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<T>(null);
            }
        }

        public static async Task<Result<T>> Delete<T>(T item, bool PublishChange = true, bool WithAudit = false, string ChangedBy = "System") where T : CommonEntityBase, new()
        {
            try
            {
                using (DataAccessAdapter adapter = WithAudit ? new AuditDataAdapter(ChangedBy) : new DataAccessAdapter())
                {
                    // The key value is read from the entity passed in, so that entity must already
                    // have its primary key set.
                    IEntityField2 pkField = item.Fields.PrimaryKeyFields.FirstOrDefault();

                    if (WithAudit)
                        await adapter.DeleteEntityAsync(item).ConfigureAwait(false);
                    else
                        await adapter.DeleteEntitiesDirectlyAsync(typeof(T), new RelationPredicateBucket(
                            EqualOpPredicateProducers.Equal(pkField, pkField.CurrentValue))).ConfigureAwait(false);

                    // Publishes the same key value that was used to choose the rows to delete.
                    if (PublishChange)
                        CloudRealTime.Ably.Publish(typeof(T).Name, pkField.CurrentValue, new CloudRealTimeMessage.EntityUpdateRealTimeMessage { Id = -1, FieldId = pkField.Name, Action = "Delete" }, true, -1);
                }
                CacheController.PurgeResultsets(typeof(T).Name);
                return new SuccessCommand<T>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<T>(null);
            }
        }

    }

}
