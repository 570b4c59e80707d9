/*
 * Exercises the static Ably wrapper and MessageQueue by publishing and checking what a second
 * AblyRealtime client, or a subscription callback, receives. Every callback adds to a
 * BlockingCollection, which Receive drains with timeouts and turns into strings for the assertions
 * to compare. The tests share the static Ably.Realtime client. One test closes and reinitializes
 * its connection, and another replaces the NLog configuration, so the assembly attribute below
 * runs tests one at a time.
 */
using System.Collections.Concurrent;
using CloudRealTime;
using CloudRealTimeMessage;
using IO.Ably;
using IO.Ably.Realtime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

public class RealTimeTests
{
    public RealTimeTests()
    {
        // xUnit makes a new instance per test, and the null check initializes the shared client
        // only once.
        if (Ably.Realtime == null) Ably.Init();
    }

    /// <summary>Subscribes a second client to the channel, as another process would.</summary>
    internal static BlockingCollection<Message> Listen(string channel)
    {
        var received = new BlockingCollection<Message>();
        // A separate client, so messages arrive over another connection than the publisher's; its
        // callback fills the collection.
        new AblyRealtime(new ClientOptions("listener")).Channels.Get(channel).Subscribe(received.Add);
        return received;
    }

    /// <summary>
    /// Waits for the expected messages (of one name, when it is given), then a little longer for
    /// any that should not come.
    /// </summary>
    internal static List<string> Receive<T>(BlockingCollection<T> received, int count, Func<T, string> text, Func<T, bool> wanted = null)
    {
        // Takes items until count of them are kept or 5 seconds pass with none. Unwanted items are
        // taken but not kept. A null predicate gives null, which is not false, so then every item
        // is kept.
        var messages = new List<string>();
        while (messages.Count < count && received.TryTake(out var item, 5000)) if (wanted?.Invoke(item) != false) messages.Add(text(item));
        // One further 400 ms wait: a message that should not come lengthens the list past count,
        // which the tests' exact counts catch.
        if (received.TryTake(out var extra, 400) && wanted?.Invoke(extra) != false) messages.Add(text(extra));
        return messages;
    }

    /// <summary>
    /// Names are compared as text, so an int name such as 7 matches the message name "7".
    /// </summary>
    internal static List<string> Receive(BlockingCollection<Message> received, int count, object name = null) =>
        Receive(received, count, m => $"{m.Name} {m.Data}", m => name == null || m.Name == name.ToString());

    [Fact]
    public void PayloadsReachAnotherClientWithTheKeysOfTheirAttributes()
    {
        var received = Listen("payloads");
        // The expected JSON keys come from the message types' attributes, for example Agent_State
        // as agentState, and null properties are still written.
        Ably.Publish("payloads", 7, new AgentRealTimeMessage { UserId = 7, Agent_State = "Idle" });
        Ably.Publish("payloads", "entity", new EntityUpdateRealTimeMessage { Id = 3, Action = "Add" });

        var messages = Receive(received, 2);
        Assert.Contains("7 {\"userid\":7,\"agentState\":\"Idle\"}", messages);
        Assert.Contains("entity {\"id\":3,\"fieldid\":null,\"action\":\"Add\",\"changedby\":null,\"data\":null}", messages);
        Assert.Equal(2, messages.Count);
    }

    [Fact]
    public async Task RepeatedPayloadIsDroppedUnlessAlwaysSentChangedOrNamedOtherwise()
    {
        var received = Listen("resend");
        var payload = new CallRealTimeMessage { UserId = 1, State = "Ringing" };
        Ably.Publish("resend", 1, payload);
        // The same payload under the same name again is not sent, so only one message arrives.
        await Ably.PublishAsync("resend", 1, payload);
        Assert.Single(Receive(received, 1));

        Ably.Publish("resend", 1, payload, alwaysSend: true);
        Assert.Single(Receive(received, 1));

        payload.State = "Answered";
        Ably.Publish("resend", 1, payload);
        // The changed state goes out under name 1, and under name 2 as well.
        Ably.Publish("resend", 2, payload);
        Assert.Equal(2, Receive(received, 2).Count(m => m.Contains("Answered")));

        Ably.Publish("resend", "text", "{\"a\":1}");
        await Ably.PublishAsync("resend", "text", "{\"a\":1}");
        // Strings compare as written: the repeat of {"a":1} is dropped, but the spaced variant is
        // sent. Order makes arrival order irrelevant.
        await Ably.PublishAsync("resend", "text", "{\"a\": 1}");
        Assert.Equal(["text {\"a\": 1}", "text {\"a\":1}"], Receive(received, 2).Order());
    }

    [Fact]
    public void SubscribeByNameGetsThatNameOnlyAndByChannelGetsEveryName()
    {
        var byName = new BlockingCollection<Message>();
        var all = new BlockingCollection<Message>();
        Ably.Subscribe("subscribe", "wanted", byName.Add);
        Ably.Subscribe("subscribe", all.Add);

        var other = new AblyRealtime(new ClientOptions("other")).Channels.Get("subscribe");
        other.Publish("wanted", "1");
        other.Publish("unwanted", "2");

        // Receive's extra wait would add "unwanted 2" had it reached the named subscription.
        Assert.Equal(["wanted 1"], Receive(byName, 1));
        Assert.Equal(["unwanted 2", "wanted 1"], Receive(all, 2).Order());
    }

    [Fact]
    public async Task PresenceEnterIsListedAndToldToSubscribers()
    {
        var told = new BlockingCollection<PresenceMessage>();
        Ably.PresenceSubscribe("presence", null, told.Add);

        await Ably.PresenceEnter("presence");

        // The member told and listed is the wrapper's own client, with client id EventMonitor.
        Assert.Equal(["EventMonitor"], Receive(told, 1, m => m.ClientId));
        Assert.Equal("EventMonitor", Assert.Single(await Ably.PresenceGetList("presence")).ClientId);
    }

    [Fact]
    public async Task InitializeAsyncResolvesTrueAndInitConnectsAndAttachesItsChannels()
    {
        // WaitAsync turns a task that never completes into a failure after 5 seconds.
        Assert.True(await Ably.InitializeAsync().WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal(ConnectionState.Connected, Ably.Realtime.Connection.State);
        var reconnect = Listen("reconnect");
        Ably.Realtime.Connection.Close();
        // Publishing straight after the connection is closed must still reach the listener.
        Ably.Publish("reconnect", "down", "{}");
        Assert.Equal(["down {}"], Receive(reconnect, 1));
        Ably.Realtime.Connection.Close();
        Assert.Equal(ConnectionState.Closed, Ably.Realtime.Connection.State);

        Ably.Init(true);
        var channel = Ably.Realtime.Channels.Get("init");
        var echoed = new BlockingCollection<Message>();
        Ably.Subscribe("init", echoed.Add);
        Ably.Publish("init", "echo", "{}");

        Assert.Equal(["echo {}"], Receive(echoed, 1));
        Assert.Equal(ConnectionState.Connected, Ably.Realtime.Connection.State);
        Assert.Equal(ChannelState.Attached, channel.State);
        Ably.Init(false);
    }

    [Fact]
    public void DisposeLetsTheWorkersFinishAndALaterAddIsLoggedAndDropped()
    {
        // Log lines go to memory so the last assertion can search them.
        var log = new NLog.Targets.MemoryTarget();
        var config = new NLog.Config.LoggingConfiguration();
        config.AddRuleForAllLevels(log);
        NLog.LogManager.Configuration = config;
        var received = Listen("queue");
        var queue = new MessageQueue(2);
        for (var i = 0; i < 4; i++) queue.AddtoQueue(new SendMessage { channelname = "queue", name = i, message = $"{i}" });

        queue.Dispose();
        // This message is added after Dispose. Receive's extra wait would collect "9 9" had it
        // been sent, and the log must name MessageQueue.AddtoQueue.
        queue.AddtoQueue(new SendMessage { channelname = "queue", name = 9, message = "9" });

        Assert.Equal(["0 0", "1 1", "2 2", "3 3"], Receive(received, 4).Order());
        Assert.Equal(0, queue.QueueCount);
        Assert.Contains(log.Logs, l => l.Contains("MessageQueue.AddtoQueue"));
    }
}
