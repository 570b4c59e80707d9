/*
 * Stand-in for the Ably client library (namespaces IO.Ably and IO.Ably.Realtime), which no registry
 * here serves, and for the Ably service, which can't be reached. It is an in-process service: every
 * AblyRealtime in the process shares its channels, a publish reaches the subscribers of that channel
 * on every client (not the publisher's own when EchoMessages is false), and presence members are kept
 * per channel. A new client connects by itself shortly after it is made, as over a network. Only the
 * members that the project calls are here.
 */
using System.Collections;
using System.Collections.Concurrent;
using IO.Ably.Realtime;

namespace IO.Ably
{
    public class ClientOptions(string key)
    {
        public string Key { get; } = key;
        public bool EchoMessages { get; set; } = true;
    }

    public class Message(string name, object data)
    {
        public string Name { get; } = name;
        public object Data { get; } = data;
    }

    public class PresenceMessage(string clientId, object data)
    {
        public string ClientId { get; } = clientId;
        public object Data { get; } = data;
    }

    public class ErrorInfo(string message)
    {
        public string Message { get; } = message;
    }

    public class AblyRealtime
    {
        static readonly List<AblyRealtime> Clients = new();

        public AblyRealtime(ClientOptions options)
        {
            Options = options;
            Channels = new RealtimeChannels(this);
            lock (Clients) Clients.Add(this);
            // Goes straight from Initialized to Connected after 100 ms and never fails; the real
            // client passes through Connecting and may end up Disconnected, Suspended or Failed.
            _ = Task.Delay(100).ContinueWith(_ => Connect());
        }

        public ClientOptions Options { get; }
        public Connection Connection { get; } = new();
        public RealtimeChannels Channels { get; }

        public void Connect() => Connection.SetState(ConnectionState.Connected);

        internal static IEnumerable<RealtimeChannel> ChannelsNamed(string name)
        {
            lock (Clients) return Clients.Select(c => c.Channels.Find(name)).Where(c => c != null).ToArray();
        }
    }
}

namespace IO.Ably.Realtime
{
    public enum ConnectionState { Initialized, Connected, Disconnected, Suspended, Closed, Failed }

    public enum ChannelState { Initialized, Attached }

    public class ConnectionStateChange(ConnectionState current)
    {
        public ConnectionState Current { get; } = current;
    }

    public class Connection
    {
        readonly List<Action<ConnectionStateChange>> _handlers = new();

        public ConnectionState State { get; private set; } = ConnectionState.Initialized;

        public void On(Action<ConnectionStateChange> handler)
        {
            lock (_handlers) _handlers.Add(handler);
        }

        public void Off(Action<ConnectionStateChange> handler)
        {
            lock (_handlers) _handlers.Remove(handler);
        }

        public void Close() => SetState(ConnectionState.Closed);

        internal void SetState(ConnectionState state)
        {
            Action<ConnectionStateChange>[] handlers;
            lock (_handlers)
            {
                if (State == state) return;
                State = state;
                handlers = _handlers.ToArray();
            }
            foreach (var handler in handlers) handler(new ConnectionStateChange(state));
        }
    }

    public class RealtimeChannels(AblyRealtime client) : IEnumerable<IRealtimeChannel>
    {
        readonly ConcurrentDictionary<string, RealtimeChannel> _channels = new();

        public IRealtimeChannel Get(string name) => _channels.GetOrAdd(name, n => new RealtimeChannel(n, client));

        internal RealtimeChannel Find(string name) => _channels.GetValueOrDefault(name);

        public IEnumerator<IRealtimeChannel> GetEnumerator() => _channels.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRealtimeChannel
    {
        string Name { get; }
        ChannelState State { get; }
        Presence Presence { get; }
        void Attach();
        Task AttachAsync();
        void Publish(string name, object data, Action<bool, ErrorInfo> callback = null);
        void Subscribe(string name, Action<Message> handler);
        void Subscribe(Action<Message> handler);
    }

    class RealtimeChannel(string name, AblyRealtime client) : IRealtimeChannel
    {
        readonly List<(string Name, Action<Message> Handler)> _subscriptions = new();

        public string Name => name;
        public ChannelState State { get; private set; } = ChannelState.Initialized;
        public Presence Presence { get; } = new(name);

        public void Attach() => State = ChannelState.Attached;

        public Task AttachAsync()
        {
            Attach();
            return Task.CompletedTask;
        }

        public void Subscribe(string name, Action<Message> handler)
        {
            lock (_subscriptions) _subscriptions.Add((name, handler));
        }

        /// <summary>
        /// Unlike the real library, subscribing does not attach the channel: State stays
        /// Initialized, yet messages still arrive.
        /// </summary>
        public void Subscribe(Action<Message> handler) => Subscribe(null, handler);

        /// <summary>
        /// Delivers synchronously on the caller's thread whatever the connection or channel state,
        /// and always reports success; the real client sends through the service and calls back
        /// when the service acknowledges or rejects the message.
        /// </summary>
        public void Publish(string name, object data, Action<bool, ErrorInfo> callback = null)
        {
            var message = new Message(name, data);
            foreach (var channel in AblyRealtime.ChannelsNamed(Name))
            {
                if (channel.Owner == client && !client.Options.EchoMessages) continue;
                (string Name, Action<Message> Handler)[] subscriptions;
                lock (channel._subscriptions) subscriptions = channel._subscriptions.Where(s => s.Name == null || s.Name == name).ToArray();
                foreach (var subscription in subscriptions) subscription.Handler(message);
            }
            callback?.Invoke(true, null);
        }

        internal AblyRealtime Owner => client;
    }

    public class Presence(string channelName)
    {
        /// <summary>
        /// Static, so members outlive their clients: a closed connection leaves its members in
        /// place, whereas the real service removes them when the client leaves.
        /// </summary>
        static readonly Dictionary<string, List<PresenceMessage>> Members = new();
        readonly List<Action<PresenceMessage>> _handlers = new();

        public void Subscribe(Action<PresenceMessage> handler)
        {
            lock (_handlers) _handlers.Add(handler);
        }

        public Task EnterClientAsync(string clientId, object data)
        {
            var member = new PresenceMessage(clientId, data);
            lock (Members)
            {
                if (!Members.TryGetValue(channelName, out var members)) Members[channelName] = members = new();
                members.RemoveAll(m => m.ClientId == clientId);
                members.Add(member);
            }
            foreach (var channel in AblyRealtime.ChannelsNamed(channelName))
            {
                Action<PresenceMessage>[] handlers;
                lock (channel.Presence._handlers) handlers = channel.Presence._handlers.ToArray();
                foreach (var handler in handlers) handler(member);
            }
            return Task.CompletedTask;
        }

        public Task<IEnumerable<PresenceMessage>> GetAsync()
        {
            lock (Members) return Task.FromResult<IEnumerable<PresenceMessage>>(Members.GetValueOrDefault(channelName)?.ToArray() ?? []);
        }
    }
}
