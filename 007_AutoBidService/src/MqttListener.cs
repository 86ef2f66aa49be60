/*
 * Connects the service to an MQTT broker on the company's task-ready topic and writes each
 * received message to an on-disk inbox instead of dispatching it on the connection's callback. A
 * separate processor reads that inbox and feeds the dispatcher. Start resolves the topics and
 * client id, opens acceptance, and then starts the processor, the client and the status publisher
 * in that order. Stop closes acceptance under the same lock that counts in-flight receive
 * callbacks, stops the publisher and the client, waits for those callbacks to finish and then
 * tears down the processor. Authentication failures reported by the client are raised again from a
 * thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AutoBidShared;

namespace AutoBidService
{
    internal sealed class MqttListener : IDisposable
    {
        private readonly string _baseDir;
        private readonly ServiceConfig _config;
        private readonly MqttTaskDispatcher _dispatcher;
        private MqttTcpClient _client;
        private MqttStatusPublisher _statusPublisher;
        private MqttIncomingMessageInbox _incomingInbox;
        private MqttIncomingMessageProcessor _incomingProcessor;
        /// <summary>
        /// Read and written only under _dispatchSync. While it is false, receive callbacks answer
        /// Retryable and persist nothing.
        /// </summary>
        private bool _accepting;
        /// <summary>
        /// Counts receive callbacks that have passed the acceptance check but have not finished
        /// persisting. Stop waits for it to reach zero, and the decrement that reaches zero pulses
        /// the waiter.
        /// </summary>
        private int _inflightDispatches;
        private readonly object _dispatchSync = new object();

        /// <summary>
        /// Raised from a thread-pool thread rather than from the client's callback thread. It uses
        /// the subscriber list captured at the moment the client reports the failure.
        /// </summary>
        public event EventHandler AuthenticationFailed;

        public MqttListener(string baseDir, ServiceConfig config)
        {
            _baseDir = baseDir;
            _config = config;
            _dispatcher = new MqttTaskDispatcher(baseDir, config);
        }

        public void Start()
        {
            // Returns before creating anything, so the later Stop finds every component null and
            // only clears the acceptance flag.
            if (!_config.MqttEnabled)
            {
                Logger.Info("MQTT listener is disabled.");
                return;
            }

            // The list is empty when the configured company code is blank after cleaning, so no
            // client is created.
            string[] topics = BuildTopicFilters();
            if (topics.Length == 0)
            {
                Logger.Warn("MQTT listener was not started because no topic filters were configured.");
                return;
            }

            // Throws if the client id and the device id differ, which aborts Start before
            // acceptance is opened or any component exists.
            string clientId = ResolveClientId();
            MqttClientPresence presence = MqttClientPresence.Create(_config.MqttCompanyCode, _config.DeviceId);
            // Acceptance opens before the client exists, so the first message delivered after
            // connecting is persisted rather than rejected.
            lock (_dispatchSync)
            {
                _accepting = true;
            }
            // The inbox and processor are created before the client so that a receive callback
            // never sees a null _incomingInbox.
            _incomingInbox = new MqttIncomingMessageInbox(_baseDir);
            _incomingProcessor = new MqttIncomingMessageProcessor(_incomingInbox, _dispatcher);
            _client = new MqttTcpClient(
                _config.MqttBrokerUri,
                clientId,
                _config.MqttUsername,
                _config.MqttPassword,
                _config.MqttCleanSession,
                _config.MqttSessionExpiryIntervalSeconds,
                _config.MqttKeepAliveSeconds,
                _config.MqttReconnectDelaySeconds,
                topics,
                _config.MqttSubscribeQos,
                presence,
                _config.MqttAutoRecoverPoisonedSession);
            // Handlers are attached before _client.Start so that no message or authentication
            // failure arrives unobserved.
            _client.ApplicationMessageReceived += ClientApplicationMessageReceived;
            _client.AuthenticationFailed += ClientAuthenticationFailed;
            _incomingProcessor.Start();

            Logger.Info(
                "MQTT_LISTENER_START ClientId=" + clientId +
                ", Topics=" + string.Join(",", topics) +
                ", SubscribeQos=" + _config.MqttSubscribeQos +
                ", AutoRecoverPoisonedSession=" + _config.MqttAutoRecoverPoisonedSession
                    .ToString().ToLowerInvariant());
            _client.Start();

            // The publisher is created after the client starts because it publishes through that
            // same client instance.
            _statusPublisher = new MqttStatusPublisher(_baseDir, _client);
            _statusPublisher.Start();
        }

        public void Stop()
        {
            // From here on, new callbacks return Retryable. Callbacks already past the check are
            // counted in _inflightDispatches and are drained below.
            lock (_dispatchSync)
            {
                _accepting = false;
            }

            try
            {
                // Clamped to 5..3600 seconds. For example, a configured value of 2 gives 5, 7200
                // gives 3600 and 60 stays 60.
                int timeoutSeconds = Math.Max(5, Math.Min(3600, _config.WorkerJobTimeoutSeconds));
                bool hadClient = _client != null;
                bool clientStopped = true;

                // The publisher stops first because its loop publishes through _client, which is
                // stopped next.
                if (_statusPublisher != null)
                {
                    _statusPublisher.Stop();
                    _statusPublisher = null;
                }

                if (_client != null)
                {
                    // Detaching first means no new callback can reach this listener while the
                    // client shuts down.
                    _client.ApplicationMessageReceived -= ClientApplicationMessageReceived;
                    _client.AuthenticationFailed -= ClientAuthenticationFailed;
                    clientStopped = _client.Stop(TimeSpan.FromSeconds(timeoutSeconds));
                }

                // When a client existed, its Stop already had the full timeout, so a zero wait
                // only checks whether the count is already zero. Without a client, the full
                // timeout is used.
                TimeSpan dispatchTimeout = hadClient
                    ? TimeSpan.Zero
                    : TimeSpan.FromSeconds(timeoutSeconds);
                // The TimeoutException still runs the finally block, so the processor is stopped
                // and the fields are cleared.
                if (!WaitForDispatches(dispatchTimeout))
                {
                    throw new TimeoutException("MQTT dispatcher did not become idle within " + timeoutSeconds + " seconds.");
                }
                if (!clientStopped)
                {
                    Logger.Warn("MQTT connection thread exceeded its shutdown timeout after message dispatch was drained.");
                }
            }
            finally
            {
                // Runs even when the drain timed out or the client's Stop threw, so a repeated
                // Stop or Dispose finds null fields and does little.
                if (_incomingProcessor != null)
                {
                    _incomingProcessor.Stop();
                    _incomingProcessor = null;
                }
                _incomingInbox = null;
                _client = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Reports back through e.ReceiveResult. The result is Accepted only after Persist returns,
        /// and Retryable when the listener is stopping or persisting throws. A null e is ignored
        /// and no result is set.
        /// </summary>
        private void ClientApplicationMessageReceived(object sender, MqttApplicationMessageEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // The acceptance check and the increment share one lock, so Stop cannot close
            // acceptance between them and miss this callback in its count.
            lock (_dispatchSync)
            {
                if (!_accepting)
                {
                    MqttApplicationMessage rejectedMessage = e.Message;
                    Logger.Warn(
                        "MQTT_LISTENER_REJECT ConnectionId=" + (rejectedMessage == null ? 0L : rejectedMessage.ConnectionId) +
                        ", Topic=" + (rejectedMessage == null ? "" : rejectedMessage.Topic) +
                        ", TaskId=" + (rejectedMessage == null ? "" : rejectedMessage.DiagnosticTaskId) +
                        ", Reason=LISTENER_STOPPING");
                    e.ReceiveResult = MqttReceiveResult.Retryable(
                        "LISTENER_STOPPING",
                        "MQTT listener is stopping before the message can be persisted to the inbox.");
                    return;
                }
                _inflightDispatches++;
            }

            try
            {
                // Persisting runs outside the lock, so a slow disk write does not block other
                // callbacks or Stop's flag change.
                string inboxPath = _incomingInbox.Persist(e.Message);
                e.ReceiveResult = MqttReceiveResult.Accepted();
                Logger.Info(
                    "MQTT_INBOX_PERSISTED ConnectionId=" + (e.Message == null ? 0L : e.Message.ConnectionId) +
                    ", TaskId=" + (e.Message == null ? "" : e.Message.DiagnosticTaskId) +
                    ", File=" + System.IO.Path.GetFileName(inboxPath));
            }
            catch (Exception ex)
            {
                e.ReceiveResult = MqttReceiveResult.Retryable("MQTT_INBOX_PERSIST_FAILED", ex.Message);
                Logger.Error(
                    "MQTT_INBOX_PERSIST_FAILED ConnectionId=" + (e.Message == null ? 0L : e.Message.ConnectionId) +
                    ", TaskId=" + (e.Message == null ? "" : e.Message.DiagnosticTaskId),
                    ex);
            }
            finally
            {
                // The decrement sits in finally so that a failed persist still releases its count.
                // PulseAll wakes WaitForDispatches once the last callback ends.
                lock (_dispatchSync)
                {
                    _inflightDispatches--;
                    if (_inflightDispatches == 0)
                    {
                        Monitor.PulseAll(_dispatchSync);
                    }
                }
            }
        }

        /// <summary>
        /// Rechecks the count after every wake. For example, with a 30 s timeout and one callback
        /// finishing after 2 s, the pulse wakes the loop, it sees zero and returns true. At the
        /// deadline it returns whether the count happens to be zero.
        /// </summary>
        private bool WaitForDispatches(TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow.Add(timeout);
            lock (_dispatchSync)
            {
                while (_inflightDispatches > 0)
                {
                    TimeSpan remaining = deadline - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero || !Monitor.Wait(_dispatchSync, remaining))
                    {
                        return _inflightDispatches == 0;
                    }
                }
                return true;
            }
        }

        private void ClientAuthenticationFailed(object sender, EventArgs e)
        {
            // The delegate is copied locally, so an unsubscribe after the null check cannot make
            // the invocation use a null handler.
            EventHandler handler = AuthenticationFailed;
            if (handler == null)
            {
                return;
            }

            // Queued to the thread pool so the client's thread returns at once instead of running
            // subscriber code.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                handler(this, EventArgs.Empty);
            });
        }

        private string[] BuildTopicFilters()
        {
            var topics = new List<string>();
            // At most one filter is produced: the task-ready topic for the cleaned company code.
            string companyCode = AutoBidShared.Constants.AutoBidConstants.MqttTopics.CleanTopicSegment(_config.MqttCompanyCode);

            if (!string.IsNullOrWhiteSpace(companyCode))
            {
                topics.Add(AutoBidShared.Constants.AutoBidConstants.MqttTopics.CompanyTaskReady(companyCode));
            }
            else
            {
                Logger.Warn("MQTT CompanyCode is empty; company topic subscription is skipped.");
            }

            return topics.ToArray();
        }

        private string ResolveClientId()
        {
            // Both values are trimmed and then compared ordinally. For example, " dev1" and "dev1"
            // pass, while "Dev1" and "dev1" throw.
            string mqttClientId = (_config.MqttClientId ?? "").Trim();
            string deviceId = (_config.DeviceId ?? "").Trim();
            if (mqttClientId.Length == 0
                || deviceId.Length == 0
                || !string.Equals(mqttClientId, deviceId, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("MQTT ClientId must come from the authenticated device identity.");
            }
            return mqttClientId;
        }
    }
}
