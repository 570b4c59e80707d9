/*
 * Integration tests of the services that AddCloudDAL registers. They cover saving, reading,
 * paging, deleting and raw SQL through UnitiService, UnitiModule, EntityService and
 * ButtonActionService, along with the audit rows, MQTT messages and Ably messages each change
 * leaves, plus ShowDiff, Default and GetUserEntry. The static Backend class starts an MQTT broker
 * and a recording subscriber once, then builds the service provider that every test here uses. The
 * tests share one database, so each works on rows with its own names or domain and filters on
 * them.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using CloudDAL.Adapter54.DatabaseSpecific;
using CloudDAL.Adapter54.EntityClasses;
using CloudDTO.Admin.DtoClasses;
using CloudRealTime;
using Lantelin.Cloud.Core.Results;
using Lantelin.Cloud.Lib.Mqtt;
using Lantelin.Cloud.Lib.MsSql;
using Lantelin.Cloud.Lib.MsSql.Audit;
using Lantelin.Cloud.Lib.MsSql.Defaults;
using Lantelin.Cloud.Lib.MsSql.DTO.Admin;
using Lantelin.Cloud.Lib.MsSql.Enums;
using Lantelin.Cloud.Lib.MsSql.Tools;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Server;
using SD.LLBLGen.Pro.ORMSupportClasses;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// The services as AddCloudDAL wires them, with an MQTT broker on 127.0.0.1 at MQTT_PORT and a
/// client of it that records every message under Entity/.
/// </summary>
static class Backend
{
    /// <summary>
    /// Concurrent because the MQTT client's callback adds while tests enumerate. Nothing is ever
    /// removed, so MqttPayload can find any message seen so far.
    /// </summary>
    static readonly ConcurrentQueue<(string Topic, string Payload)> MqttMessages = new();
    public static readonly ServiceProvider Services;

    /// <summary>
    /// A static constructor runs once, before Backend is first used, so the broker and subscriber
    /// are up before any service is built.
    /// </summary>
    static Backend()
    {
        // An MQTT_PORT already set is kept. Otherwise port 0 lets the OS pick a free port, which
        // is read and then released for the broker to bind.
        if (Environment.GetEnvironmentVariable("MQTT_PORT") == null)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Environment.SetEnvironmentVariable("MQTT_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
            free.Stop();
        }
        Environment.SetEnvironmentVariable("MQTT_HOST", "127.0.0.1");
        var port = int.Parse(Environment.GetEnvironmentVariable("MQTT_PORT"));
        // Static constructors cannot await, so each start and connect blocks with Wait.
        new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build()).StartAsync().Wait();
        var subscriber = new MqttClientFactory().CreateMqttClient();
        subscriber.ApplicationMessageReceivedAsync += e =>
        {
            MqttMessages.Enqueue((e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString()));
            return Task.CompletedTask;
        };
        subscriber.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build()).Wait();
        // # is the MQTT multi-level wildcard, so every topic under Entity/, such as
        // Entity/Add/CustomerEntity, is recorded.
        subscriber.SubscribeAsync("Entity/#").Wait();
        Services = new ServiceCollection().AddLogging().AddCloudDAL().BuildServiceProvider();
    }

    public static UnitiService Uniti => Services.GetRequiredService<UnitiService>();

    /// <summary>
    /// Polls up to 50 passes with 100 ms sleeps, about 5 seconds, and returns null if nothing
    /// matches. The comma after the id keeps id 1 from matching a payload for id 12.
    /// </summary>
    public static string MqttPayload(string topic, int id)
    {
        for (var i = 0; i < 50; i++, Thread.Sleep(100))
            foreach (var message in MqttMessages)
                if (message.Topic == topic && message.Payload.StartsWith($"{{\"Id\":{id},")) return message.Payload;
        return null;
    }

    /// <summary>
    /// Default() fills a customer's defaults, ServerId 35 among them, so ServerId is set afterwards
    /// to the server saved just before. That server is saved with PublishChange false.
    /// </summary>
    public static async Task<CustomerEntity> SavedCustomer(string name, string domain, int noAnswerTimeout = 25)
    {
        var server = new ServerEntity();
        await Uniti.Save(server, PublishChange: false);
        var customer = new CustomerEntity();
        customer.Default();
        customer.Name = name;
        customer.DomainName = domain;
        customer.ServerId = server.ServerId;
        customer.DefaultNoanswerTimeout = noAnswerTimeout;
        await Uniti.Save(customer);
        return customer;
    }

    /// <summary>
    /// The entity argument fixes T, whose class name is the AffectedEntityName searched. Returns
    /// the action type ids in AuditInfoId order, for example [1, 2] after an insert and an update.
    /// </summary>
    public static async Task<List<int>> AuditActions<T>(T entity, int key) =>
        (await Uniti.GetAll<AuditInfoEntity>(a => a.AffectedEntityName == typeof(T).Name && a.PrimaryKeyValue == key.ToString()))
        .Data.OrderBy(a => a.AuditInfoId).Select(a => a.AuditActionTypeId).ToList();
}

public class ServiceTests
{
    static UnitiService Uniti => Backend.Uniti;

    [Fact]
    public void AddCloudDalRegistersTheServicesAndStartsTheRealTimeClient()
    {
        // A second provider is built here and disposed at the end, apart from Backend's shared
        // one.
        using var services = new ServiceCollection().AddLogging().AddCloudDAL().BuildServiceProvider();

        Assert.NotNull(services.GetRequiredService<UnitiService>());
        Assert.NotNull(services.GetRequiredService<ButtonActionService>());
        Assert.NotNull(services.GetRequiredService<MqttClientService>());
        Assert.NotNull(Ably.Realtime);
        // AddCloudDAL registers the connection string whose Initial Catalog, ConnectPBX, names the
        // database these tests share.
        Assert.Contains("Initial Catalog=ConnectPBX", RuntimeConfiguration.GetConnectionString(DataAccessAdapter.ConnectionStringKeyName));
        Assert.NotNull(ApplicationLogging.CreateLogger<ServiceTests>());
    }

    [Fact]
    public async Task SaveInsertsAndUpdatesWithAuditAndAnnouncesOnMqttAndAbly()
    {
        // Listening starts before the save so the Add announcement is not missed; the channel is
        // named after the entity class.
        var ably = RealTimeTests.Listen("CustomerEntity");
        var server = (await Uniti.Save(new ServerEntity())).Data;
        var customer = new CustomerEntity { Name = "Save AB", DomainName = "save.example", ServerId = server.ServerId };

        var added = await Uniti.Save(customer, "bob");
        customer.Description = "changed";
        // The customer is no longer new after the first save, so this save is an update and gets
        // audit action 2.
        var updated = await Uniti.Save(customer);

        Assert.Equal(ResultType.OK, added.ResultType);
        Assert.Equal(ResultType.OK, updated.ResultType);
        Assert.True(customer.CustomerId > 0);
        Assert.Equal([1, 2], await Backend.AuditActions(customer, customer.CustomerId));
        // MQTT carries PascalCase keys, and Ably (below) lowercase ones, for the same content.
        Assert.Equal($"{{\"Id\":{customer.CustomerId},\"FieldId\":\"CustomerId\",\"Action\":\"Add\",\"ChangedBy\":null,\"Data\":null}}",
            Backend.MqttPayload("Entity/Add/CustomerEntity", customer.CustomerId));
        Assert.NotNull(Backend.MqttPayload("Entity/Update/CustomerEntity", customer.CustomerId));
        // Messages on the channel are named by the entity's key, so filtering on CustomerId skips
        // other customers' messages.
        var messages = RealTimeTests.Receive(ably, 2, customer.CustomerId);
        Assert.Contains($"{customer.CustomerId} {{\"id\":{customer.CustomerId},\"fieldid\":\"CustomerId\",\"action\":\"Add\",\"changedby\":null,\"data\":null}}", messages);
        Assert.Contains(messages, m => m.Contains("\"action\":\"Update\""));

        // A null entity gives an Invalid result instead of an exception.
        Assert.Equal(ResultType.Invalid, (await Uniti.Save<CustomerEntity>(null)).ResultType);
        var synced = new CustomerEntity { Name = "Sync AB", DomainName = "save.example", ServerId = server.ServerId };
        Assert.Equal(ResultType.OK, Uniti.SaveSync(synced).ResultType);
        Assert.Equal("Sync AB", (await Uniti.Get<CustomerEntity>(c => c.CustomerId == synced.CustomerId)).Data.Name);
    }

    [Fact]
    public async Task ReadsFilterPrefetchOrderCountAndAggregate()
    {
        // Saved out of name order, with timeouts 20, 10 and 30. Ordering therefore cannot pass by
        // insertion order, the maximum is 30 and the sum is 60.
        foreach (var (name, timeout) in new[] { ("Read B", 20), ("Read A", 10), ("Read C", 30) })
            await Backend.SavedCustomer(name, "reads.example", timeout);
        var customerB = (await Uniti.Get<CustomerEntity>(c => c.Name == "Read B")).Data;
        await Uniti.Save(new UserEntity { CustomerId = customerB.CustomerId, Extension = "200" });
        Expression<Func<CustomerEntity, bool>> reads = c => c.DomainName == "reads.example";

        // The filter goes through the Customer relation, and the prefetch loads that customer into
        // user.Customer.
        var user = (await Uniti.Get<UserEntity>(u => u.Customer.Name == "Read B", p => p.Prefetch(u => u.Customer))).Data;

        Assert.Equal("Read B", user.Customer.Name);
        Assert.Equal(3, (await Uniti.GetAll(reads)).Data.Count);
        Assert.Equal(2, (await Uniti.GetAll(reads, MaxCount: 2)).Data.Count);
        Assert.Equal(3, (await Uniti.GetAllInclude(reads, null, null, null, c => c.Name)).Data.Count);
        Assert.Equal(3, Uniti.GetAllSync(reads).Data.Count);
        Assert.Equal(["Read A", "Read B", "Read C"], (await Uniti.GetAllOrderBy(c => c.Name, reads)).Data.Select(c => c.Name));
        Assert.Equal(["Read C", "Read B", "Read A"], (await Uniti.GetAllOrderBy(c => c.Name, reads, Descending: true)).Data.Select(c => c.Name));
        Assert.True((await Uniti.Any(reads)).Data);
        Assert.False((await Uniti.Any<CustomerEntity>(c => c.DomainName == "none.example")).Data);
        Assert.Equal(3, (await Uniti.Count(reads)).Data);
        Assert.Equal(30, (await Uniti.GetMax(reads, c => c.DefaultNoanswerTimeout)).Data);
        Assert.Equal(60, (await Uniti.GetSum(reads, c => c.DefaultNoanswerTimeout)).Data);

        // EF Core cannot translate GetHashCode to SQL, and the service reports Unexpected with the
        // exception's text rather than throwing.
        var failed = await Uniti.GetAll<CustomerEntity>(c => c.Name.GetHashCode() == 0);
        Assert.Equal(ResultType.Unexpected, failed.ResultType);
        Assert.Contains("could not be translated", failed.Message);
    }

    [Fact]
    public async Task PagingOrdersFirstThenSkipsThenTakes()
    {
        foreach (var name in new[] { "E", "C", "A", "D", "B" }) await Backend.SavedCustomer(name, "page.example");
        Expression<Func<CustomerEntity, bool>> page = c => c.DomainName == "page.example";

        // Ascending A to E, skip 1, take 2 gives B, C; descending E to A gives D, C. Ordering
        // comes before Skip and MaxCount.
        Assert.Equal(["B", "C"], (await Uniti.GetAllOrderBy(c => c.Name, page, MaxCount: 2, Skip: 1)).Data.Select(c => c.Name));
        Assert.Equal(["D", "C"], (await Uniti.GetAllOrderBy(c => c.Name, page, MaxCount: 2, Skip: 1, Descending: true)).Data.Select(c => c.Name));
        // Without ordering, only the count is fixed.
        Assert.Equal(2, (await Uniti.GetAll(page, MaxCount: 2, Skip: 1)).Data.Count);
        Assert.Equal(2, (await Uniti.GetAllInclude(page, MaxCount: 2, Skip: 1)).Data.Count);
    }

    [Fact]
    public async Task DeletesRemoveTheRowsWithAuditAndAnnounceOnMqtt()
    {
        var customers = new List<CustomerEntity>();
        foreach (var name in new[] { "Delete 1", "Delete 2", "Delete 3" }) customers.Add(await Backend.SavedCustomer(name, "deletes.example"));

        Assert.Equal(ResultType.OK, (await Uniti.Delete(customers[0])).ResultType);
        Assert.Equal(ResultType.OK, (await Uniti.Delete<CustomerEntity>(c => c.Name == "Delete 2")).ResultType);
        // Delete 2 is gone, so the same predicate finds nothing.
        Assert.Equal(ResultType.NotFound, (await Uniti.Delete<CustomerEntity>(c => c.Name == "Delete 2")).ResultType);
        // Only Delete 3 is left to remove in this domain.
        Assert.Equal(ResultType.OK, (await Uniti.DeleteAll<CustomerEntity>(c => c.DomainName == "deletes.example")).ResultType);

        Assert.False((await Uniti.Any<CustomerEntity>(c => c.DomainName == "deletes.example")).Data);
        foreach (var customer in customers)
        {
            // Each of the three gets an insert and a delete, with no update, whichever delete path
            // removed it.
            Assert.Equal([1, 3], await Backend.AuditActions(customer, customer.CustomerId));
            Assert.NotNull(Backend.MqttPayload("Entity/Delete/CustomerEntity", customer.CustomerId));
        }

        var buttons = new List<ButtonActionEntity>();
        foreach (var serial in new[] { "DEL-1", "DEL-2", "DEL-3" }) buttons.Add((await Uniti.Save(new ButtonActionEntity { ButtonSerialNumber = serial })).Data);
        Assert.Equal(ResultType.OK, (await Uniti.Delete(buttons[0])).ResultType);
        Assert.Equal(ResultType.OK, (await Uniti.Delete<ButtonActionEntity>(b => b.ButtonSerialNumber == "DEL-2")).ResultType);
        // The same three delete paths are run for an entity type that is checked only by what is
        // left.
        Assert.Equal(ResultType.OK, (await Uniti.DeleteAll<ButtonActionEntity>(b => b.ButtonSerialNumber.StartsWith("DEL-"))).ResultType);
        Assert.False((await Uniti.Any<ButtonActionEntity>(b => b.ButtonSerialNumber.StartsWith("DEL-"))).Data);
    }

    [Fact]
    public async Task ExecuteSqlRunsAStatementAndReturnsTheRowsAffected()
    {
        var customer = await Backend.SavedCustomer("Sql AB", "sql.example");

        // EF Core names a table after the entity class when the context has no DbSet for it, as
        // EntityContext does. With no WHERE, every customer row, including other tests' rows, is
        // updated, so the count compared is of all customers.
        var rows = await Uniti.ExecuteSQLAsync("UPDATE \"CustomerEntity\" SET \"Description\" = \"Name\"");

        Assert.Equal((await Uniti.Count<CustomerEntity>()).Data, rows.Data);
        Assert.Equal("Sql AB", (await Uniti.Get<CustomerEntity>(c => c.CustomerId == customer.CustomerId)).Data.Description);
    }

    [Fact]
    public async Task UnitiModuleSavesWithOrWithoutAuditReadsAndDeletes()
    {
        var ably = RealTimeTests.Listen("ReportEntity");
        var plain = new ReportEntity { Range = "week" };
        var audited = new ReportEntity { Range = "month" };
        // The closure reads ReportId when the query runs, after the saves below have set the keys.
        Expression<Func<ReportEntity, bool>> both = r => r.ReportId == plain.ReportId || r.ReportId == audited.ReportId;

        Assert.Equal(ResultType.OK, (await UnitiModule.Save(plain)).ResultType);
        Assert.Equal(ResultType.OK, (await UnitiModule.Save(audited, WithAudit: true, ChangedBy: "carol")).ResultType);

        Assert.Empty(await Backend.AuditActions(plain, plain.ReportId));
        Assert.Equal([1], await Backend.AuditActions(audited, audited.ReportId));
        Assert.Equal("week", (await UnitiModule.Get<ReportEntity>(r => r.ReportId == plain.ReportId)).Data.Range);
        Assert.Equal(2, (await UnitiModule.GetAll(both)).Data.Count);
        Assert.Equal(2, UnitiModule.GetAllSync(both).Data.Count);

        // Deleting by key with audit gives plain its first audit row, a delete.
        Assert.Equal(ResultType.OK, (await UnitiModule.Delete<ReportEntity>(plain.ReportId, WithAudit: true, ChangedBy: "carol")).ResultType);
        Assert.Equal(ResultType.OK, (await UnitiModule.Delete(audited, WithAudit: true, ChangedBy: "carol")).ResultType);
        Assert.Empty((await UnitiModule.GetAll(both)).Data);
        Assert.Equal([3], await Backend.AuditActions(plain, plain.ReportId));
        Assert.Equal([1, 3], await Backend.AuditActions(audited, audited.ReportId));
        // Exactly four, because Receive's extra wait would count a fifth.
        var messages = RealTimeTests.Receive(ably, 4);
        Assert.Contains($"{plain.ReportId} {{\"id\":-1,\"fieldid\":\"ReportId\",\"action\":\"Add\",\"changedby\":null,\"data\":null}}", messages);
        Assert.Contains($"{audited.ReportId} {{\"id\":-1,\"fieldid\":\"ReportId\",\"action\":\"Delete\",\"changedby\":null,\"data\":null}}", messages);
        Assert.Equal(4, messages.Count);
    }

    [Fact]
    public async Task EntityServiceSavesReadsAndDeletesByKey()
    {
        // Built directly from the provider's logger factory rather than resolved from the
        // provider.
        var service = new EntityService<BillingSmsEntity>(Backend.Services.GetRequiredService<ILoggerFactory>());
        var ably = RealTimeTests.Listen("BillingSmsEntity");
        var sms = new BillingSmsEntity();

        Assert.Equal(ResultType.OK, (await service.Save(sms)).ResultType);
        Assert.Equal(sms.BillingSmsId, (await service.Get(s => s.BillingSmsId == sms.BillingSmsId)).Data.BillingSmsId);
        Assert.Contains((await service.GetAll()).Data, s => s.BillingSmsId == sms.BillingSmsId);
        Assert.Equal(ResultType.OK, (await service.Delete(sms.BillingSmsId)).ResultType);
        Assert.Null((await service.Get(s => s.BillingSmsId == sms.BillingSmsId)).Data);
        Assert.Equal(ResultType.Invalid, (await service.Save(null)).ResultType);
        // Only the Delete arrives. A save announcement would have been taken by Receive's extra
        // wait and failed the exact list.
        Assert.Equal([$"{sms.BillingSmsId} {{\"id\":-1,\"fieldid\":\"BillingSmsId\",\"action\":\"Delete\",\"changedby\":null,\"data\":null}}"], RealTimeTests.Receive(ably, 1));

        var reports = new EntityService<ReportEntity>(Backend.Services.GetRequiredService<ILoggerFactory>());
        var report = new ReportEntity { Range = "day" };
        await reports.Save(report);
        // Listening starts after the save, so only the delete by key can arrive.
        var reportAbly = RealTimeTests.Listen("ReportEntity");
        Assert.Equal(ResultType.OK, (await reports.Delete(report.ReportId)).ResultType);
        Assert.Null((await reports.Get(r => r.ReportId == report.ReportId)).Data);
        Assert.Contains("\"fieldid\":\"ReportId\"", Assert.Single(RealTimeTests.Receive(reportAbly, 1, report.ReportId)));
    }

    [Fact]
    public async Task ButtonActionServiceSavesReadsListsAndDeletes()
    {
        var service = Backend.Services.GetRequiredService<ButtonActionService>();
        var ably = RealTimeTests.Listen("ButtonActionEntity");

        Assert.Equal(5, (await service.Save(new ButtonAction { ButtonSerialNumber = "BTN-1", CustomerId = 5 })).Data.CustomerId);
        // A second save of BTN-1 replaces its CustomerId 5 with 6.
        Assert.Equal(6, (await service.Save(new ButtonAction { ButtonSerialNumber = "BTN-1", CustomerId = 6 })).Data.CustomerId);
        await service.Save(new ButtonAction { ButtonSerialNumber = "BTN-2", CustomerId = 7 });

        Assert.Equal(6, (await service.Get("BTN-1")).Data.CustomerId);
        Assert.Equal(["BTN-1"], (await service.GetAll(6)).Data.Select(b => b.ButtonSerialNumber));
        Assert.Equal(["BTN-1", "BTN-2"], (await service.GetAll()).Data.Select(b => b.ButtonSerialNumber).Order());
        Assert.Equal(ResultType.OK, (await service.Delete("BTN-1")).ResultType);
        Assert.Null((await service.Get("BTN-1")).Data);
        // Messages are named by serial number. The exact three, with the extra wait, show that the
        // second BTN-1 save sent nothing on this channel.
        Assert.Equal(["BTN-1 Add", "BTN-1 Delete", "BTN-2 Add"],
            RealTimeTests.Receive(ably, 3, m => $"{m.Name} {Newtonsoft.Json.Linq.JObject.Parse((string)m.Data)["action"]}").Order());
    }

    [Fact]
    public async Task ShowDiffGivesTheKeyAndTheOldAndNewValueOfEachChangedField()
    {
        var saved = await Backend.SavedCustomer("Diff 1", "diff.example");
        // Read back, so the fields hold stored values and none is marked changed.
        var fetched = (await Uniti.Get<CustomerEntity>(c => c.CustomerId == saved.CustomerId)).Data;

        fetched.Name = "Diff 2";
        // Default() already set Active to true, so this assigns no new value and the diff holds
        // Name alone.
        fetched.Active = true;
        var diff = ShowDiff.GetChanges(fetched);

        Assert.Equal(saved.CustomerId.ToString(), diff.PrimaryKeyValue);
        var change = Assert.Single(diff.Changes);
        Assert.Equal(("Name", "Diff 1", "Diff 2"), (change.Name, change.OldValue, change.NewValue));
    }

    [Fact]
    public async Task DefaultsFillNewEntitiesAndLeaveAFetchedDiversionAsItIs()
    {
        var customer = new CustomerEntity();
        customer.Default();
        // ServerId 35 here is why SavedCustomer overwrites it.
        Assert.Equal((true, "sv", 25, "system.Tele2Proxy", (byte)CustomerTypeEnum.Company, 35),
            (customer.Active, customer.DefaultLanguage, customer.DefaultNoanswerTimeout, customer.DefaultSipTrunk, customer.CustomerType, customer.ServerId));

        var diversion = new DiversionEntity();
        diversion.Default();
        Assert.Equal(("User", "User", false), (diversion.AddedBy, diversion.ChangeBy, diversion.Sensitiv));
        diversion.AddedBy = "Import";
        await Uniti.Save(diversion);
        var fetched = (await Uniti.Get<DiversionEntity>(d => d.DiversionId == diversion.DiversionId)).Data;
        // Default() on a fetched diversion keeps its stored AddedBy and AddedDate.
        fetched.Default();
        Assert.Equal("Import", fetched.AddedBy);
        Assert.Equal(diversion.AddedDate, fetched.AddedDate);
    }

    [Fact]
    public async Task GetUserEntryFindsTheUserOfAnExtensionAtItsCustomerDomain()
    {
        var acme = await Backend.SavedCustomer("Acme", "acme.example");
        var other = await Backend.SavedCustomer("Other", "other.example");
        var user = new UserEntity { CustomerId = acme.CustomerId, Extension = "100" };
        await Uniti.Save(user);
        // A second user with extension 100 at another customer, so the domain must pick the user.
        await Uniti.Save(new UserEntity { CustomerId = other.CustomerId, Extension = "100" });

        // The part before @ is the extension and the part after it is the customer's domain. True
        // also loads Customer.Server, which is left null without it.
        var found = await Uniti.GetUserEntry("100@acme.example", true);

        Assert.Equal(user.UserId, found.UserId);
        Assert.Equal("acme.example", found.Customer.DomainName);
        Assert.Equal(acme.ServerId, found.Customer.Server.ServerId);
        Assert.Null((await Uniti.GetUserEntry("100@acme.example")).Customer.Server);
        Assert.Null(await Uniti.GetUserEntry("100"));
        // Input without exactly one @ gives null.
        Assert.Null(await Uniti.GetUserEntry("100@acme@example"));
    }
}
