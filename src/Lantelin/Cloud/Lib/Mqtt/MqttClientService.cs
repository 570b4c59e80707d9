/*
 * Publishes text messages over one MQTT client that is registered as a singleton, so callers that
 * resolve it share one connection. Each publish holds a lock while it connects if needed and
 * sends, so calls run one at a time and never race to connect; failures are logged, not thrown.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using MQTTnet;

namespace Lantelin.Cloud.Lib.Mqtt
{
    /// <summary>
    /// Publishes to the MQTT broker that the settings MQTT_HOST and MQTT_PORT name (default
    /// localhost:1883), connecting on first use and again after the connection is lost.
    /// </summary>
    public class MqttClientService(ILogger<MqttClientService> logger) : IDisposable
    {
        private readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        /// <summary>
        /// With a count of one, a second caller waits until the first has connected instead of
        /// connecting again.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);

        public async Task PublishAsync(string topic, string payload)
        {
            await _lock.WaitAsync();
            try
            {
                if (!_client.IsConnected)
                {
                    var host = Environment.GetEnvironmentVariable("MQTT_HOST") ?? "localhost";
                    // int.Parse throws on a non-numeric MQTT_PORT; the catch below logs the
                    // exception, and the message is not sent.
                    var port = int.Parse(Environment.GetEnvironmentVariable("MQTT_PORT") ?? "1883");
                    await _client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(host, port).Build());
                }
                await _client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build());
            }
            catch (Exception ex)
            {
                // The caller's await still completes normally, so a failed message is dropped, and
                // the next call tries to connect again.
                logger.LogError(ex, "Unable to publish on MQTT topic " + topic);
            }
            finally
            {
                _lock.Release();
            }
        }

        public void Dispose() => _client.Dispose();
    }

    public static class MqttServiceCollectionExtensions
    {
        public static IServiceCollection AddMqttClient(this IServiceCollection services)
        {
            services.TryAddSingleton<MqttClientService>();
            return services;
        }
    }
}
