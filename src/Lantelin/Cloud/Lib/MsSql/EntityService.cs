using System.Linq.Expressions;
using CloudDAL.Adapter54.DatabaseSpecific;
using CloudDAL.Adapter54.EntityClasses;
using CloudDAL.Adapter54.HelperClasses;
using CloudDAL.Adapter54.Linq;
using Lantelin.Cloud.Core.Results;
using Microsoft.Extensions.Logging;
using SD.LLBLGen.Pro.LinqSupportClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace Lantelin.Cloud.Lib.MsSql
{
    public class EntityService<T>
        where T : CommonEntityBase
    {
        private readonly ILogger _logger;

        public EntityService(ILoggerFactory logger)
        {
            _logger = logger.CreateLogger(GetType().FullName);
        }

        /// <summary>
        /// Metóda na generické vykonanie SELECT príkazu.
        /// Vhodná hlavne na Select podľa Id daného objektu.
        /// </summary>
        /// <param name="predicate">Výraz inštancie objektu, ak nie je nastavený, dáta sa budú načítavať ale všetkých záznamov (SELECT * FROM)</param>
        /// <returns>Vráti inštanciu objektu, v ktorom boli dáta načítané</returns>
        public async Task<Result<List<T>>> GetAll(Expression<Func<T, bool>>? predicate = null)
        {
            try
            {
                List<T>? all;
                using (var adapter = new DataAccessAdapter())
                {
                    var linqMetaData = new LinqMetaData(adapter);
                    IQueryable<T> query = linqMetaData.GetQueryableForEntity<T>().AsQueryable();

                    if (predicate != null)
                        query = query.Where(predicate);

                    query = query.CacheResultset(120, typeof(T).Name);

                    all = await query.ToListAsync();
                }

                return new SuccessResult<List<T>>(all);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<List<T>>();
            }
        }

        /// <summary>
        /// Metóda na generické vykonanie SELECT príkazu.
        /// Vhodná hlavne na Select podľa Id daného objektu.
        /// </summary>
        /// <param name="predicate">Výraz inštancie objektu, ak nie je nastavený, dáta sa budú načítavať ale všetkých záznamov (SELECT * FROM)</param>
        /// <returns>Vráti inštanciu objektu, v ktorom boli dáta načítané</returns>
        public async Task<Result<T>> Get(Expression<Func<T, bool>>? predicate = null)
        {
            var item = default(T);
            try
            {
                using (var adapter = new DataAccessAdapter())
                {
                    var linqMetaData = new LinqMetaData(adapter);
                    IQueryable<T> query = linqMetaData.GetQueryableForEntity<T>().AsQueryable();

                    if (predicate != null)
                        query = query.Where(predicate);

                    query = query.CacheResultset(120, typeof(T).Name);

                    item = await query.FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<T>();
            }

            return new SuccessResult<T>(item);
        }
        
        public async Task<Result<T>> Save(T? item)
        {
            if (item == null)
            {
                return new InvalidResult<T>("Nothing to save");
            }
            
            try
            {
                // Create a DataAccessAdapter, a typical ORMSupportClasses IDataAccessCore implementation.
                using var adapter = new DataAccessAdapter();

                await adapter.SaveEntityAsync(item, true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<T>();
            }
            
            CacheController.PurgeResultsets(typeof(T).Name);

            return new SuccessResult<T>(item);
        }

        public async Task<Result<T>> Delete(int Id)
        {
            try
            {
                using var adapter = new DataAccessAdapter();
                var pkField = Activator.CreateInstance<T>().Fields.PrimaryKeyFields.First();
                await adapter.DeleteEntitiesDirectlyAsync(typeof(T), new RelationPredicateBucket(pkField.Equal(Id))).ConfigureAwait(false);

                CloudRealTime.Ably.Publish(typeof(T).Name, Id,
                    new CloudRealTimeMessage.EntityUpdateRealTimeMessage
                        { Id = -1, FieldId = pkField.Name, Action = "Delete" });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return new UnexpectedResult<T>();
            }

            CacheController.PurgeResultsets(typeof(T).Name);
            return new SuccessCommand<T>();
        }
    }
}
