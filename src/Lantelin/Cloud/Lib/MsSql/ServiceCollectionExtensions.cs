/*
 * Configures the global LLBLGen runtime for SQL Server and registers the data-access services for
 * dependency injection. AddCloudDAL calls AddConfig first, so the connection string, query engine
 * and realtime client are set before the MQTT client, the resultset cache and the singleton
 * services are registered.
 */
using CloudDAL.Adapter54.DatabaseSpecific;
using CloudDAL.Adapter54.HelperClasses;
using Lantelin.Cloud.Lib.MsSql.DTO.Admin;
using Lantelin.Cloud.Lib.Mqtt;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SD.LLBLGen.Pro.DQE.SqlServer;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace Lantelin.Cloud.Lib.MsSql;

public static class ServiceCollectionExtensions
{
    public static void AddConfig()
    {
        RuntimeConfiguration.AddConnectionString("ConnectionString.SQL Server (SqlClient)",
            "Server=tcp:sqlserver.example,1433;Initial Catalog=ConnectPBX;Persist Security Info=False;User ID=dbUser;Password=<password>;MultipleActiveResultSets=False;Encrypt=True;TrustServerCertificate=False;Connection Timeout=30;");

        // Registers System.Data.SqlClient as the provider and makes generated SQL target the SQL
        // Server 2017 compatibility level.
        RuntimeConfiguration.ConfigureDQE<SQLServerDQEConfiguration>(c =>
            c.AddDbProviderFactory(typeof(System.Data.SqlClient.SqlClientFactory), "System.Data.SqlClient")
                .SetDefaultCompatibilityLevel(SqlServerCompatibilityLevel.SqlServer2017)
        );
        
        SD.LLBLGen.Pro.ORMSupportClasses.EntityCore<IEntityFields2>.MarkSavedEntitiesAsFetched = true;
        
        CloudRealTime.Ably.Init(false);
    }
    
    public static IServiceCollection AddCloudDAL(this IServiceCollection services)
    {
        // AddConfig has no guard, so each call repeats this global setup, while TryAddSingleton
        // skips services already registered.
        AddConfig();
            
        // MQTT
        services.AddMqttClient();

        // CacheController
        CacheController.RegisterCache("", new ResultsetCache());
        
        // EntityService
        services.TryAddSingleton<ButtonActionService>();

        // Services
        services.TryAddSingleton<UnitiService>();

        return services;
    }
}
