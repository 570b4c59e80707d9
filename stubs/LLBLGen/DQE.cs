/*
 * Stand-in for the SQL Server query engine of the LLBLGen Pro runtime (SD.LLBLGen.Pro.DQE.SqlServer),
 * which NuGet does not serve. The queries run on the EF Core database of ORMSupportClasses.cs, so the
 * provider factory and compatibility level are taken and have no effect.
 */
namespace SD.LLBLGen.Pro.DQE.SqlServer
{
    public enum SqlServerCompatibilityLevel { SqlServer2017 }

    public class SQLServerDQEConfiguration
    {
        public SQLServerDQEConfiguration AddDbProviderFactory(Type factoryType, string invariantName) => this;

        public SQLServerDQEConfiguration SetDefaultCompatibilityLevel(SqlServerCompatibilityLevel compatibilityLevel) => this;
    }
}
