using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CloudDAL.Adapter54.DatabaseSpecific
{
    /// <summary>
    /// Adapter over the database whose connection string is registered under ConnectionStringKeyName.
    /// </summary>
    public partial class DataAccessAdapter : DataAccessAdapterBase
    {
        public const string ConnectionStringKeyName = "ConnectionString.SQL Server (SqlClient)";

        public DataAccessAdapter()
            : base(RuntimeConfiguration.GetConnectionString(ConnectionStringKeyName))
        {
        }
    }
}
