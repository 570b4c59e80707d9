/*
 * A caller of the back end: starts an MQTT broker, wires the services with AddCloudDAL, listens on
 * the Ably channel CustomerEntity from a second client, saves a server, a customer and a user, and
 * prints what comes back. It runs on the stand-ins of stubs/: an in-memory database and an
 * in-process Ably service.
 */
using System.Net;
using CloudDAL.Adapter54.EntityClasses;
using IO.Ably;
using Lantelin.Cloud.Lib.MsSql;
using Lantelin.Cloud.Lib.MsSql.Defaults;
using Lantelin.Cloud.Lib.MsSql.Enums;
using Lantelin.Cloud.Lib.MsSql.Tools;
using Lantelin.Cloud.Lib.MsSql.Validation;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using MQTTnet.Server;

var name = args.Length > 0 ? args[0] : "Acme AB";
var domain = args.Length > 1 ? args[1] : "acme.example";
var port = int.Parse(Environment.GetEnvironmentVariable("MQTT_PORT") ?? "1883");

var broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
    .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build());
broker.InterceptingPublishAsync += e =>
{
    Console.WriteLine($"MQTT {e.ApplicationMessage.Topic}: {e.ApplicationMessage.ConvertPayloadToString()}");
    return Task.CompletedTask;
};
await broker.StartAsync();

var services = new ServiceCollection().AddLogging().AddCloudDAL().BuildServiceProvider();
var uniti = services.GetRequiredService<UnitiService>();
new AblyRealtime(new ClientOptions("example")).Channels.Get("CustomerEntity")
    .Subscribe(message => Console.WriteLine($"Ably CustomerEntity {message.Name}: {message.Data}"));

var server = (await uniti.Save(new ServerEntity(), "example")).Data;
var customer = new CustomerEntity();
customer.Default();
customer.Name = name;
customer.DomainName = domain;
customer.ServerId = server.ServerId;
foreach (var error in new CustomerEntityValidator().Validate(customer).Errors) Console.WriteLine($"Invalid: {error.ErrorMessage}");

var saved = await uniti.Save(customer, "example");
Console.WriteLine($"Saved customer {customer.CustomerId}: {customer.Name} ({customer.DomainName}): {saved.ResultType}");
customer.Description = "Changed by the example";
Console.WriteLine($"Saved it again with a description: {(await uniti.Save(customer, "example")).ResultType}");

await uniti.Save(new UserEntity { CustomerId = customer.CustomerId, Extension = "100", Firstname = "Ann" }, "example");
var user = await uniti.GetUserEntry($"100@{domain}", true);
Console.WriteLine(user == null ? $"No user 100@{domain}" :
    $"User 100@{domain}: {user.Firstname} (user {user.UserId}) of {user.Customer.Name} on server {user.Customer.Server.ServerId}");

// The Ably queue and the MQTT client send in the background: give them a moment.
await Task.Delay(1500);
foreach (var audit in (await uniti.GetAll<AuditInfoEntity>()).Data)
    Console.WriteLine($"Audit {audit.ActionDateTime:T} {(AuditInfoActionTypeEnum)audit.AuditActionTypeId} {audit.AffectedEntityName} {audit.PrimaryKeyValue} by {audit.ChangedBy}: {audit.ActionData}");
await broker.StopAsync();
