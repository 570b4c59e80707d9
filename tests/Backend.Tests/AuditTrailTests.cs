/*
 * Checks that saves and deletes through AuditDataAdapter leave AuditInfoEntity rows with the
 * action, the changing user and the changed values. It also checks that excluded entity types
 * leave no rows, and that direct deletes are refused there but run on the plain adapter. The
 * constructor registers a connection string whose Initial Catalog, the only part the adapter base
 * reads, names the database these tests share. Dispose registers again whatever was there before.
 */
using CloudDAL.Adapter54.DatabaseSpecific;
using CloudDAL.Adapter54.EntityClasses;
using CloudDAL.Adapter54.HelperClasses;
using CloudDAL.Adapter54.Linq;
using Newtonsoft.Json.Linq;
using SD.LLBLGen.Pro.LinqSupportClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using Xunit;

namespace Backend.Tests;

public class AuditTrailTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the earlier registration,
    /// not the one made below.
    /// </summary>
    readonly string _registered = RuntimeConfiguration.GetConnectionString(DataAccessAdapter.ConnectionStringKeyName);

    public AuditTrailTests()
    {
        RuntimeConfiguration.AddConnectionString(DataAccessAdapter.ConnectionStringKeyName, "Server=tcp:db.example;Initial Catalog=AuditTrailTests");
    }

    public void Dispose() => RuntimeConfiguration.AddConnectionString(DataAccessAdapter.ConnectionStringKeyName, _registered);

    /// <summary>
    /// Reads through a plain DataAccessAdapter and orders by AuditInfoId, so rows[0], rows[1] and
    /// rows[2] below follow that id.
    /// </summary>
    static Task<List<AuditInfoEntity>> AuditRows(string entityName) =>
        new LinqMetaData(new DataAccessAdapter()).GetQueryableForEntity<AuditInfoEntity>().Where(a => a.AffectedEntityName == entityName).OrderBy(a => a.AuditInfoId).ToListAsync();

    [Fact]
    public async Task InsertUpdateAndDeleteOfACustomerAreAudited()
    {
        using var adapter = new AuditDataAdapter("alice");
        var server = new ServerEntity();
        adapter.SaveEntity(server, false, false);
        var customer = new CustomerEntity { Name = "Acme", DomainName = "acme.example", ServerId = server.ServerId };

        await adapter.SaveEntityAsync(customer);
        Assert.False(customer.IsNew);
        // Only Name is marked changed here, so the update's audit data below holds that field
        // alone.
        customer.Name = "Acme AB";
        await adapter.SaveEntityAsync(customer);
        var stored = await new LinqMetaData(adapter).GetQueryableForEntity<CustomerEntity>().Where(c => c.CustomerId == customer.CustomerId).ToListAsync();
        await adapter.DeleteEntityAsync(customer);

        Assert.Equal("Acme AB", Assert.Single(stored).Name);
        Assert.Empty(await new LinqMetaData(adapter).GetQueryableForEntity<CustomerEntity>().Where(c => c.CustomerId == customer.CustomerId).ToListAsync());
        var rows = (await AuditRows("CustomerEntity")).Where(a => a.PrimaryKeyValue == customer.CustomerId.ToString()).ToList();
        // Action types 1, 2 and 3 stand for the insert, the update and the delete, in that order.
        Assert.Equal([1, 2, 3], rows.Select(a => a.AuditActionTypeId));
        Assert.All(rows, a => Assert.Equal("alice", a.ChangedBy));
        var inserted = JObject.Parse(rows[0].ActionData);
        Assert.Equal("Acme", (string)inserted["Name"]);
        Assert.Equal(server.ServerId, (int)inserted["ServerId"]);
        // The generated key is not part of the insert data.
        Assert.Null(inserted["CustomerId"]);
        Assert.Equal("{\"Name\":\"Acme AB\"}", rows[1].ActionData);
        Assert.Equal("{}", rows[2].ActionData);
    }

    [Fact]
    public async Task ExcludedEntitiesAreNotAudited()
    {
        using var adapter = new AuditDataAdapter("alice");
        var sms = new BillingSmsEntity();
        await adapter.SaveEntityAsync(sms);

        Assert.NotEqual(0, sms.BillingSmsId);
        Assert.Empty(await AuditRows("BillingSmsEntity"));
    }

    [Fact]
    public async Task DirectDeletesAreRefusedWhenAuditedAndDeleteOnlyTheMatchingRowsOtherwise()
    {
        using var adapter = new DataAccessAdapter();
        var kept = new BillingSmsEntity();
        var deleted = new BillingSmsEntity();
        adapter.SaveEntity(kept);
        adapter.SaveEntity(deleted);
        var filter = new RelationPredicateBucket(BillingSmsFields.BillingSmsId.Equal(deleted.BillingSmsId));

        // The base runs OnDeleteEntitiesDirectly before its DELETE statement. The count of 2 on
        // the next line checks that the refused call removed neither row.
        await Assert.ThrowsAsync<NotImplementedException>(() => new AuditDataAdapter("alice").DeleteEntitiesDirectlyAsync(typeof(BillingSmsEntity), filter));
        Assert.Equal(2, await new LinqMetaData(adapter).GetQueryableForEntity<BillingSmsEntity>().Where(s => s.BillingSmsId == kept.BillingSmsId || s.BillingSmsId == deleted.BillingSmsId).CountAsync());
        // The plain adapter runs one DELETE on the entity's table. It matches BillingSmsId to the
        // filter value, passed as a parameter, and returns the rows affected: here 1.
        Assert.Equal(1, await adapter.DeleteEntitiesDirectlyAsync(typeof(BillingSmsEntity), filter));
        // All rows are read, since other tests in this catalog may leave BillingSmsEntity rows, so
        // only the two ids are checked.
        var left = await new LinqMetaData(adapter).GetQueryableForEntity<BillingSmsEntity>().ToListAsync();
        Assert.Contains(left, s => s.BillingSmsId == kept.BillingSmsId);
        Assert.DoesNotContain(left, s => s.BillingSmsId == deleted.BillingSmsId);
    }
}
