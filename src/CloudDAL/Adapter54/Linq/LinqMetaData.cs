using CloudDAL.Adapter54.EntityClasses;
using SD.LLBLGen.Pro.LinqSupportClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CloudDAL.Adapter54.Linq
{
    /// <summary>
    /// Queryable sources of the entities, read through the given adapter.
    /// </summary>
    public partial class LinqMetaData(DataAccessAdapterBase adapterToUse)
    {
        public DataSource2<TEntity> GetQueryableForEntity<TEntity>() where TEntity : class => new(adapterToUse);

        public DataSource2<ButtonActionEntity> ButtonAction => GetQueryableForEntity<ButtonActionEntity>();
    }
}
