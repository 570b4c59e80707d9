/*
 * Queues outgoing real-time messages and publishes them to Ably channels from background workers,
 * and wraps the channel subscribe and presence calls. Publish and PublishAsync only serialize and
 * enqueue. Two workers, started by the static Queue, take items from a shared blocking collection
 * and wait for a connected client. Each worker drops a payload that matches the last one recorded
 * for the same channel and name, and otherwise publishes it and then pauses to spread the send
 * rate. Init or InitializeAsync must create Realtime before anything is sent or subscribed,
 * because the workers and the helpers read it directly.
 */
using IO.Ably;
using IO.Ably.Realtime;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static IO.Ably.Realtime.IRealtimeChannel;

namespace CloudRealTime
{
    public static class Ably
    {
        static string AblyApiKey = "<ABLY_API_KEY>";
        static string SandboxApiKey = "<ABLY_SANDBOX_API_KEY>";
        /// <summary>
        /// Created on the first use of Ably. Creating it starts two consumer workers straight away,
        /// whether or not Realtime exists yet.
        /// </summary>
        public static MessageQueue Queue = new MessageQueue(2);
        /// <summary>
        /// Holds the last payload sent for each channel and name pair. Consume prunes, checks and
        /// replaces the entries while holding MessageQueue's static lock, and it keeps at most one
        /// entry per pair.
        /// </summary>
        public static List<LastSendedMessage> SentRealTimeMessage = new List<LastSendedMessage>();

        /// <summary>
        /// Both Init and InitializeAsync pass this to ClientOptions. It always returns AblyApiKey.
        /// </summary>
        static string ApiKey
        {

            get { return AblyApiKey; }
        }

        /// <summary>
        /// Stays null until Init or InitializeAsync runs. Each call of either one replaces it with
        /// a new client and registers a new state handler.
        /// </summary>
        public static AblyRealtime Realtime { get; set; }


  



        /// <summary>
        /// Serializes data with Newtonsoft.Json, so the JsonProperty attributes on the message
        /// classes decide the text. That text is also what the resend check compares. The method
        /// returns once the item is queued, and later send errors are only logged by a worker.
        /// </summary>
        public static void Publish(string ChannelName, object name, object data,bool alwaysSend = false, int cacheMinutes=-1) 
        {
            var message = JsonConvert.SerializeObject(data);
            Queue.AddtoQueue(new SendMessage() { channelname = ChannelName, name = name, message = message, alwaysSend= alwaysSend, cacheMinutes = cacheMinutes });
        }

        /// <summary>
        /// Queues the string unchanged, and the resend check compares it exactly. Two JSON strings
        /// that differ only in spacing or property order therefore count as different and are both
        /// sent.
        /// </summary>
        public static void Publish(string ChannelName, object name, string message, bool alwaysSend = false, int cacheMinutes = -1)
        {         
            Queue.AddtoQueue(new SendMessage() { channelname = ChannelName, name = name, message = message,  alwaysSend = alwaysSend, cacheMinutes = cacheMinutes });
        }





        /// <summary>
        /// Has no cacheMinutes parameter, so the string overload runs with its default of -1.
        /// </summary>
        public static async Task PublishAsync(string ChannelName, object name, object data, bool alwaysSend = false)
        {

            var message = JsonConvert.SerializeObject(data);
            await PublishAsync(ChannelName, name, message, alwaysSend);

        }


        /// <summary>
        /// Contains no await, so the returned task is already complete when the call returns. The
        /// actual publish happens later on a worker.
        /// </summary>
        public static async Task PublishAsync(string ChannelName, object name, string message, bool alwaysSend = false, int cacheMinutes = -1)
        {


            Queue.AddtoQueue(new SendMessage() { channelname = ChannelName, name = name, message = message, alwaysSend = alwaysSend, cacheMinutes = cacheMinutes });
        }



        public static void Subscribe(string ChannelName, string name, Action<Message> handler)
        {
            // Channels.Get returns the existing channel for this name or creates one, so repeated
            // calls add more handlers to the same channel. Throws if Realtime has not been
            // created.
            IRealtimeChannel realtimeChannel = Realtime.Channels.Get(ChannelName);
            realtimeChannel.Subscribe(name, handler);
        }

        public static void Subscribe(string ChannelName, Action<Message> handler)
        {
            IRealtimeChannel realtimeChannel = Realtime.Channels.Get(ChannelName);
            // The handler receives every message on the channel, whatever its name.
            realtimeChannel.Subscribe(handler);
        }

        public static void PresenceSubscribe(string ChannelName, string name ,Action<PresenceMessage> handler)
        {
            IRealtimeChannel realtimeChannel = Realtime.Channels.Get(ChannelName);
            // Subscribes the handler to all presence events on the channel.
            realtimeChannel.Presence.Subscribe(handler);
        }


     

        public static async Task<IEnumerable<PresenceMessage>> PresenceGetList(string ChannelName)
        {
           IRealtimeChannel channel = Ably.Realtime.Channels.Get(ChannelName);
       

           // Resolves with the channel's presence members once the request completes.
           return   await channel.Presence.GetAsync();


        }

        public static async Task PresenceEnter( string ChannelName)
        {
            IRealtimeChannel channel = Ably.Realtime.Channels.Get(ChannelName);
            // Enters presence for the fixed client id "EventMonitor" with no data.
            await channel.Presence.EnterClientAsync("EventMonitor", null);
        }


        /// <summary>
        /// Creates a client with echo turned off. The returned task resolves true at the first
        /// Connected state, and it does not complete until a Connected state is seen. TrySetResult
        /// makes later Connected events harmless.
        /// </summary>
        public static async Task<bool> InitializeAsync()
        {
      
            var task = new TaskCompletionSource<bool>();
            Realtime = new AblyRealtime( new ClientOptions(ApiKey)  { EchoMessages = false} );
            Realtime.Connection.On((args) =>
            {
                if (args.Current == ConnectionState.Connected)
                {

                    // Attaches every channel already taken from the client on each connect,
                    // including reconnects.
                    foreach (var c in Realtime.Channels) c.Attach();
              
                    task.TrySetResult(true);

                }
                if (args.Current == ConnectionState.Disconnected)
                {
                    // Only Disconnected triggers a reconnect here. Init also reconnects from
                    // Suspended, Closed and Failed.
                    Realtime.Connect();
                }

            });


       
            return await task.Task.ConfigureAwait(false);




        }

        /// <summary>
        /// Returns right after creating the client, without waiting for a connection. EchoMessages
        /// decides whether this client receives its own publishes.
        /// </summary>
        public static void Init(bool EchoMessages = false)
        {

            
            ClientOptions options = new ClientOptions(ApiKey) {
                EchoMessages = EchoMessages } ;
            Realtime = new AblyRealtime(options);
                Realtime.Connection.On((args) =>
                {
                    switch (args.Current)
                    {


                        case ConnectionState.Disconnected:
                        case ConnectionState.Suspended:
                        case ConnectionState.Closed:
                        case ConnectionState.Failed:
                            // Any of these four states triggers Connect, so even a Closed
                            // connection is opened again.
                            Realtime.Connect();
                            break;



                        case ConnectionState.Connected:
                            foreach (var c in Realtime.Channels) c.Attach();

                            break;


                    }



                });

            
            


        }




        
    }



    /// <summary>
    /// Records the last payload sent for one channel and name. SendDateTime is in local time and
    /// drives the pruning in Consume.
    /// </summary>
    public class LastSendedMessage
    {
    
        public string Channel { get; set; }
        public string Name { get; set; }
        public string Message { get; set; } 
        public DateTime SendDateTime { get; set; }
    }


    /// <summary>
    /// Buffers SendMessage items and publishes them from the worker loops that the constructor
    /// starts. Dispose ends those loops once the buffer is empty.
    /// </summary>
    public class MessageQueue :IDisposable
    {
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This lock is static, so every MessageQueue instance shares one lock around the single
        /// Ably.SentRealTimeMessage list.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Holds the local time of the last AddtoQueue call. It is set even when the add that
        /// follows fails.
        /// </summary>
        public DateTime LastPacket;

        private readonly System.Collections.Concurrent.BlockingCollection<SendMessage> _packetQ = new System.Collections.Concurrent.BlockingCollection<SendMessage>();
        private readonly int RateLimitPerSec = 25;
        private readonly int DelayTime = 10;
        public MessageQueue(int workerCount)
        {
            // Uses integer division: with 2 workers, 25 / 2 = 12 and 1000 / 12 = 83 ms. Each
            // worker pauses 83 ms after a publish, so the two together send about 24 messages a
            // second.
            DelayTime = 1000 / (RateLimitPerSec / workerCount);
            for (int i = 0; i < workerCount; i++)
          
            Task.Factory.StartNew(Consume);

           

          }
    


         
        /// <summary>
        /// Never throws. An add after Dispose raises an exception, which is caught and logged, and
        /// the message is dropped.
        /// </summary>
        public void AddtoQueue(SendMessage incoming)
        {

            try
            {

                LastPacket = DateTime.Now;
                _packetQ.Add(incoming);

            }
            catch (Exception e)
            {
                Logger.Error(e, "MessageQueue.AddtoQueue");
            }

        }


        /// <summary>
        /// Runs until the collection is marked complete and empty. If one item throws, the error is
        /// logged and the loop moves on, so that message is lost and not retried. A message skipped
        /// by the resend check also skips the pause.
        /// </summary>
        async void Consume()
        {

            try {
                foreach (var sendMessage in _packetQ.GetConsumingEnumerable())
                {

                    try
                    {

                        // Before publishing, registers a state handler that reconnects from any
                        // down state and completes the task on Connected. It then starts a connect,
                        // waits, and removes the handler again.
                        if (Ably.Realtime.Connection.State != ConnectionState.Connected)
                        {

                            var task = new TaskCompletionSource<bool>();
                            Action<ConnectionStateChange> handler = (state) =>
                            {


                                switch (state.Current)
                                {
                                    case ConnectionState.Disconnected:
                                    case ConnectionState.Suspended:
                                    case ConnectionState.Closed:
                                    case ConnectionState.Failed:
                                        Ably.Realtime.Connect();
                                        break;

                                    case ConnectionState.Connected:
                                        task.TrySetResult(true);
                                        break;



                                }
                            };
                            Ably.Realtime.Connection.On(handler);
                            Ably.Realtime.Connect();
                            await task.Task.ConfigureAwait(false);
                            Ably.Realtime.Connection.Off(handler);

                        }
                        lock (_locker)
                        {
                            // Adds cacheMinutes to the current time, so the default -1 removes
                            // records older than one minute. A payload sent at time t therefore
                            // blocks the same text until t plus one minute.
                            Ably.SentRealTimeMessage.RemoveAll(c => c.SendDateTime < DateTime.Now.AddMinutes(sendMessage.cacheMinutes));
                            if (sendMessage.alwaysSend == false)
                            {
                                // Skips the item only when the channel, the name text and the
                                // message all match. A null name makes ToString throw, and the
                                // per-item catch logs that.
                                var found = Ably.SentRealTimeMessage.FirstOrDefault(c => c.Channel == sendMessage.channelname && c.Name == sendMessage.name.ToString() && c.Message == sendMessage.message);
                                if (found != null) continue;
                            }
                            
                            // Removing the old record first keeps one entry per pair. alwaysSend
                            // messages are recorded too, so they restart the one-minute window for
                            // later normal sends.
                            Ably.SentRealTimeMessage.RemoveAll(c => c.Channel == sendMessage.channelname && c.Name == sendMessage.name.ToString());
                            Ably.SentRealTimeMessage.Add(new LastSendedMessage() { Channel = sendMessage.channelname, Name = sendMessage.name.ToString(), Message = sendMessage.message, SendDateTime = DateTime.Now });

                        }


                        var channel = Ably.Realtime.Channels.Get(sendMessage.channelname);
                        if (channel.State != ChannelState.Attached) await channel.AttachAsync();
                        // Publish is not awaited, so its result is only handled in the callback and
                        // the pause starts at once. A failed send is no longer recorded as sent.
                        channel.Publish(sendMessage.name.ToString(), sendMessage.message, (success, error) =>
                        {
                            if (error != null)
                            {
                                lock (_locker) Ably.SentRealTimeMessage.RemoveAll(c => c.Channel == sendMessage.channelname && c.Name == sendMessage.name.ToString() && c.Message == sendMessage.message);
                                Logger.Error("Unable to Publish message. Reason: " + error.Message);
                                Logger.Error("channel status :" + channel.State.ToString() + " name:" + channel.Name);
                            }
                            else
                            {
                                Logger.Trace("{0} Publish message OK", DateTime.Now.ToLongTimeString());
                                Logger.Trace("Name {0} , Message {1}", sendMessage.name.ToString(), sendMessage.message);
                            }
                        });

                        await Task.Delay(DelayTime);
                    }
                    catch (Exception ex)
                    {
                        lock (_locker) Ably.SentRealTimeMessage.RemoveAll(c => c.Channel == sendMessage.channelname && c.Name == sendMessage.name?.ToString() && c.Message == sendMessage.message);
                        Logger.Error(ex, "Unable to publish message. Reason: " + ex.Message);
                       
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MessageQueue.Consume()");
            }

        }



        /// <summary>
        /// Counts only the items still waiting; items a worker has already taken are not included.
        /// </summary>
        public int QueueCount
        {
            get { return _packetQ.Count; }
        }

        public void Dispose()
        {
            // Workers finish the items already queued and then their loops end.
            _packetQ.CompleteAdding();
        }
    }

    public class SendMessage
    {
        public string channelname { get; set; }
        public object name { get; set; }
        public string message { get; set; }

        /// <summary>
        /// When true, the resend check is skipped, but the send is still recorded.
        /// </summary>
        public bool alwaysSend { get; set; } = false;
        public int cacheMinutes { get; set; } = -1;

    }
    
}
