/*
 * Runs an MQTT 5 client over raw TCP or WebSocket on one background thread. That thread connects,
 * subscribes, reads packets, and reconnects after a delay whenever an attempt fails. Each received
 * application message goes to the ApplicationMessageReceived handler. A QoS 1 or 2 acknowledgement
 * is sent only after the handler reports the message accepted into the inbox; otherwise the
 * connection is dropped so the broker delivers the message again. Outgoing publishes share the
 * stream with the reader thread under a write lock. PublishAndWaitForAcknowledgement blocks on a
 * per-packet-id waiter, which the reader completes on PUBACK and CloseConnection fails when the
 * connection ends. Repeated early failures of a resumed session schedule one clean-start
 * reconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Start must run before publishing. Publish and PublishCore throw IOException while no
    /// connection stream is set. PublishAndWaitForAcknowledgement also requires the current
    /// connection to have passed CONNACK, SUBACK and the online publish.
    /// </summary>
    internal sealed class MqttTcpClient : IDisposable
    {
        /// <summary>
        /// Control packet type numbers carried in the high four bits of the fixed header.
        /// TryReadPacket extracts them with (h &gt;&gt; 4) &amp; 0x0F, and the senders shift them
        /// left by four before adding flag bits.
        /// </summary>
        private const int PacketTypeConnect = 1;
        private const int PacketTypeConnAck = 2;
        private const int PacketTypePublish = 3;
        private const int PacketTypePubAck = 4;
        private const int PacketTypePubRec = 5;
        private const int PacketTypePubRel = 6;
        private const int PacketTypePubComp = 7;
        private const int PacketTypeSubscribe = 8;
        private const int PacketTypeSubAck = 9;
        private const int PacketTypePingReq = 12;
        private const int PacketTypePingResp = 13;
        private const int PacketTypeDisconnect = 14;
        /// <summary>
        /// Seconds WaitForSubAck keeps reading before it throws a TimeoutException, which ends the
        /// attempt and leads ConnectionLoop to reconnect.
        /// </summary>
        private const int SubscriptionAckTimeoutSeconds = 10;
        /// <summary>
        /// Interval between MQTT_HEALTH log lines. LogHealthIfNeeded checks it on every pass of the
        /// read loop, so the interval is at least this long, plus up to one read timeout.
        /// </summary>
        private const int DiagnosticHeartbeatSeconds = 300;
        /// <summary>
        /// Qualifying failures needed inside the window before a clean start is scheduled. For
        /// example, failures at 0s, 12s and 25s schedule it. If the third came at 35s, the 0s entry
        /// would be pruned first and the count would stay at two.
        /// </summary>
        private const int PoisonedSessionFailureThreshold = 3;
        private const int PoisonedSessionFailureWindowSeconds = 30;
        /// <summary>
        /// A failure counts as early only if it happens within this many seconds after an accepted
        /// CONNACK. A resumed session that survives longer is not suspected.
        /// </summary>
        private const int PoisonedSessionEarlyFailureSeconds = 5;

        private readonly string _brokerUri;
        private readonly string _clientId;
        private readonly string _username;
        private readonly string _password;
        private readonly bool _cleanSession;
        /// <summary>
        /// Configured session expiry as given. ResolveSessionExpiryIntervalSeconds decides what is
        /// actually sent, depending on clean start.
        /// </summary>
        private readonly uint _sessionExpiryIntervalSeconds;
        private readonly int _keepAliveSeconds;
        private readonly int _reconnectDelaySeconds;
        private readonly string[] _topicFilters;
        private readonly int _subscribeQos;
        /// <summary>
        /// Optional presence settings. When set, CONNECT carries a will message on LwtTopic, and
        /// after subscribing the same payload is published on OnlineTopic.
        /// </summary>
        private readonly MqttClientPresence _presence;
        private readonly bool _autoRecoverPoisonedSession;
        /// <summary>
        /// Guards _thread so that concurrent Start and Stop calls see a consistent thread
        /// reference.
        /// </summary>
        private readonly object _lifecycleLock = new object();
        /// <summary>
        /// Serialises whole packets on the stream. The reader thread (pings, acknowledgements) and
        /// callers of Publish write concurrently, and without this lock their bytes could
        /// interleave inside a packet.
        /// </summary>
        private readonly object _writeLock = new object();
        private readonly object _packetIdLock = new object();
        private readonly object _sessionRecoveryLock = new object();
        /// <summary>
        /// Guards _persistedIncomingQos2, which HandleQos2Publish and HandlePubRel read and change.
        /// </summary>
        private readonly object _incomingQos2Lock = new object();
        /// <summary>
        /// Monitor object for _incomingOperations. EndIncomingOperation pulses it and
        /// WaitForIncomingOperations waits on it.
        /// </summary>
        private readonly object _incomingOperationLock = new object();
        private readonly object _outgoingPublishAckLock = new object();
        /// <summary>
        /// Times of recent early failures of a resumed session, oldest first. Only touched under
        /// _sessionRecoveryLock and pruned to the window on each new failure.
        /// </summary>
        private readonly Queue<DateTime> _poisonedSessionFailuresUtc = new Queue<DateTime>();
        /// <summary>
        /// Ids of QoS 2 messages already accepted into the inbox but not yet released by PUBREL. A
        /// DUP redelivery with one of these ids is answered with PUBREC without calling the handler
        /// again.
        /// </summary>
        private readonly HashSet<ushort> _persistedIncomingQos2 = new HashSet<ushort>();
        /// <summary>
        /// Waiters from PublishAndWaitForAcknowledgement, keyed by packet id. The reader thread
        /// completes them on PUBACK, and CloseConnection fails and removes every one still present.
        /// </summary>
        private readonly Dictionary<ushort, PendingPublishAcknowledgement> _pendingOutgoingPublishAcks = new Dictionary<ushort, PendingPublishAcknowledgement>();

        private System.Threading.Thread _thread;
        /// <summary>
        /// Volatile because Stop sets it from another thread while the connection, read and
        /// reconnect-delay loops poll it.
        /// </summary>
        private volatile bool _stopping;

        /// <summary>
        /// TCP transport of the current attempt. It stays null for WebSocket connections, where the
        /// stream owns the socket.
        /// </summary>
        private TcpClient _tcpClient;
        /// <summary>
        /// Stream of the current connection, null between attempts. Writers copy it into a local
        /// first, so the reference they use does not change if CloseConnection clears the field
        /// meanwhile.
        /// </summary>
        private System.IO.Stream _stream;
        private DateTime _lastWriteUtc;
        private DateTime _lastPacketUtc;
        private DateTime _lastPingUtc;
        /// <summary>
        /// Set when a PINGREQ is written and cleared by any received packet in MarkPacketReceived.
        /// SendPingIfNeeded fails the connection if it stays set for more than twice the
        /// keep-alive.
        /// </summary>
        private bool _pingOutstanding;
        /// <summary>
        /// Interlocked flag. It is only ever set to 1, so AuthenticationFailed is raised at most
        /// once for the life of this instance, across all reconnects.
        /// </summary>
        private int _authenticationFailureSignaled;
        /// <summary>
        /// Number of publish or PUBREL handlings in progress, changed under _incomingOperationLock.
        /// </summary>
        private int _incomingOperations;
        /// <summary>
        /// Incremented once per attempt, so connection ids start at 1 and tie log lines and
        /// messages to one connection.
        /// </summary>
        private long _connectionSequence;
        private long _activeConnectionId;
        private DateTime _connectionStartedUtc;
        private DateTime _activeConnAckUtc;
        /// <summary>
        /// This field and the ones that follow are reset at the start of each attempt in
        /// ConnectAndReadLoop. After the attempt ends, EvaluatePoisonedSessionFailure reads them to
        /// decide whether the failure counts.
        /// </summary>
        private bool _activeCleanStart;
        private bool _activeSessionRecoveryAttempt;
        private bool _activeConnAckAccepted;
        private bool _activeSessionPresent;
        private bool _activeSubAckObserved;
        private bool _activeDisconnectReceived;
        /// <summary>
        /// True only after CONNACK, SUBACK (when subscribing) and the online publish have all
        /// succeeded. CloseConnection clears it.
        /// </summary>
        private volatile bool _activeReady;
        /// <summary>
        /// Interlocked flag: 1 means the next attempt should use clean start once.
        /// ConnectAndReadLoop exchanges it back to 0 when it takes it.
        /// </summary>
        private int _cleanStartRecoveryPending;
        private DateTime _lastHealthLogUtc;
        private DateTime _lastPingResponseUtc;
        /// <summary>
        /// Per-connection counters. Incremented with Interlocked, reset at each attempt, and read
        /// for log lines only.
        /// </summary>
        private long _receivedPublishCount;
        private long _persistedPublishCount;
        private long _rejectedPublishCount;
        private long _duplicatePublishCount;
        private long _pingRequestCount;
        private long _pingResponseCount;
        /// <summary>
        /// Next outgoing packet id. NextPacketId never hands out 0, and PublishCore returns 0 to
        /// mean a QoS 0 publish.
        /// </summary>
        private ushort _nextPacketId = 1;

        /// <summary>
        /// Raised synchronously on the reader thread for each received publish. The handler is
        /// expected to set ReceiveResult. An acknowledgement follows only when that result reports
        /// AcceptedToInbox.
        /// </summary>
        public event EventHandler<MqttApplicationMessageEventArgs> ApplicationMessageReceived;

        /// <summary>
        /// Raised once on the connection thread when CONNACK rejects with code 0x86 or 0x87, before
        /// that attempt fails.
        /// </summary>
        public event EventHandler AuthenticationFailed;

        /// <summary>
        /// Clamps the settings. Keep-alive becomes at least 5 seconds and the reconnect delay at
        /// least 1 second. Subscribe QoS is forced into 0..2, so 3 becomes 2 and -1 becomes 0. A
        /// null filter list becomes empty, which skips SUBSCRIBE entirely.
        /// </summary>
        public MqttTcpClient(
            string brokerUri,
            string clientId,
            string username,
            string password,
            bool cleanSession,
            uint sessionExpiryIntervalSeconds,
            int keepAliveSeconds,
            int reconnectDelaySeconds,
            string[] topicFilters,
            int subscribeQos,
            MqttClientPresence presence = null,
            bool autoRecoverPoisonedSession = true)
        {
            _brokerUri = brokerUri;
            _clientId = clientId;
            _username = username;
            _password = password;
            _cleanSession = cleanSession;
            _sessionExpiryIntervalSeconds = sessionExpiryIntervalSeconds;
            _keepAliveSeconds = Math.Max(5, keepAliveSeconds);
            _reconnectDelaySeconds = Math.Max(1, reconnectDelaySeconds);
            _topicFilters = topicFilters ?? new string[0];
            _subscribeQos = Math.Max(0, Math.Min(2, subscribeQos));
            _presence = presence;
            _autoRecoverPoisonedSession = autoRecoverPoisonedSession;
        }

        /// <summary>
        /// Does nothing while the connection thread is alive. After Stop, a new background thread
        /// is created, so the process can exit without joining it.
        /// </summary>
        public void Start()
        {
            lock (_lifecycleLock)
            {
                if (_thread != null && _thread.IsAlive)
                {
                    return;
                }

                // Reset before the new thread starts; a leftover true from an earlier Stop would
                // make the loop exit at once.
                _stopping = false;
                _thread = new System.Threading.Thread(ConnectionLoop);
                _thread.IsBackground = true;
                _thread.Name = "AutoBidService.Mqtt";
                _thread.Start();
            }
        }

        /// <summary>
        /// Uses a five-second drain budget for in-flight message handling; the thread join has its
        /// own five-second limit.
        /// </summary>
        public void Stop()
        {
            Stop(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Shuts down in order. It sets the stop flag, waits for in-flight inbox handling, sends
        /// DISCONNECT, closes the transport and joins the thread. Returns true only if draining and
        /// joining both finished in time.
        /// </summary>
        internal bool Stop(TimeSpan drainTimeout)
        {
            // Set first so the read loop takes no new packets and the reconnect loop does not
            // begin another attempt.
            _stopping = true;

            // Waiting while the stream is still open lets a handler that is persisting a message
            // finish and send its acknowledgement before the connection goes away.
            bool drained = WaitForIncomingOperations(drainTimeout);
            if (!drained)
            {
                Logger.Warn("MQTT incoming message handling did not drain before connection shutdown. Inflight=" + GetIncomingOperationCount().ToString());
            }

            try
            {
                // Errors are ignored because the connection may already be broken; closing follows
                // either way.
                SendDisconnect();
            }
            catch
            {
            }

            // Closing the stream makes the reader's pending read fail. Its loop then sees
            // _stopping and exits without logging an error.
            CloseConnection();

            System.Threading.Thread thread;
            lock (_lifecycleLock)
            {
                thread = _thread;
            }

            // Skips the join when Stop runs on the connection thread itself, for example from an
            // event handler, because a thread cannot join itself.
            bool joined = thread == null ||
                          ReferenceEquals(thread, System.Threading.Thread.CurrentThread) ||
                          thread.Join(TimeSpan.FromSeconds(5));
            if (!joined)
            {
                Logger.Warn("MQTT thread did not stop within timeout.");
            }

            lock (_lifecycleLock)
            {
                // Clears the reference only if no Start replaced the thread meanwhile and the old
                // thread has ended, so a still-running thread is not forgotten.
                if (ReferenceEquals(_thread, thread) && (thread == null || !thread.IsAlive))
                {
                    _thread = null;
                }
            }

            return drained && joined;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Fire-and-forget publish. A qos above 0 is sent as QoS 1, and its PUBACK is only logged
        /// because no waiter is registered.
        /// </summary>
        public void Publish(string topic, string payload, int qos, bool retain)
        {
            PublishCore(topic, payload, qos, retain, null);
        }

        /// <summary>
        /// Sends a QoS 1, non-retained publish and blocks until a PUBACK, the connection close or
        /// the timeout. A PUBACK reason code of 0x80 or higher raises MqttPublishRejectedException,
        /// a close before PUBACK raises IOException, and silence raises TimeoutException.
        /// </summary>
        internal void PublishAndWaitForAcknowledgement(string topic, string payload, TimeSpan timeout)
        {
            if (!_activeReady)
            {
                throw new IOException("MQTT is not ready for application publishing.");
            }

            if (timeout <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // The waiter is registered inside PublishCore before the packet is written, so a
            // PUBACK arriving straight away still finds it.
            PendingPublishAcknowledgement pending = new PendingPublishAcknowledgement();
            ushort packetId = PublishCore(topic, payload, 1, false, pending);
            try
            {
                if (!pending.WaitHandle.WaitOne(timeout))
                {
                    throw new TimeoutException("Timed out waiting for MQTT PUBACK. PacketId=" + packetId.ToString());
                }

                if (!pending.Success)
                {
                    if (pending.AcknowledgementReceived)
                    {
                        throw new MqttPublishRejectedException(packetId, pending.ReasonCode);
                    }

                    throw new IOException("MQTT publish was not acknowledged successfully. PacketId=" + packetId.ToString() +
                        ", ReasonCode=" + FormatReasonCode(pending.ReasonCode) + ", Detail=" + pending.FailureMessage);
                }
            }
            finally
            {
                // Removed on every outcome, including timeout, so a late PUBACK for this id finds
                // no entry. Complete tolerates a handle that has already been disposed.
                lock (_outgoingPublishAckLock)
                {
                    _pendingOutgoingPublishAcks.Remove(packetId);
                }

                pending.Dispose();
            }
        }

        /// <summary>
        /// Encodes and writes one PUBLISH and returns its packet id, or 0 for QoS 0. The body is
        /// the topic string, then the packet id for QoS 1, an empty property length, and the UTF-8
        /// payload.
        /// </summary>
        private ushort PublishCore(string topic, string payload, int qos, bool retain, PendingPublishAcknowledgement pendingAcknowledgement)
        {
            if (string.IsNullOrWhiteSpace(topic))
            {
                throw new InvalidOperationException("MQTT publish topic is empty.");
            }

            // Only QoS 0 and QoS 1 are ever sent from here; any positive request, including 2,
            // becomes 1.
            qos = qos > 0 ? 1 : 0;

            // Reading the field once means a concurrent CloseConnection cannot swap the stream
            // between this check and the write.
            Stream stream = _stream;
            if (stream == null)
            {
                throw new IOException("MQTT is not connected.");
            }

            byte[] bytes = Encoding.UTF8.GetBytes(payload ?? "");
            ushort packetId = 0;
            // Packet ids are only taken for QoS 1, so QoS 0 publishes do not use up identifiers.
            if (qos > 0)
            {
                packetId = NextPacketId();
                if (pendingAcknowledgement != null)
                {
                    lock (_outgoingPublishAckLock)
                    {
                        _pendingOutgoingPublishAcks.Add(packetId, pendingAcknowledgement);
                    }
                }
            }

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    WriteString(ms, topic);
                    if (qos > 0)
                    {
                        WriteUInt16(ms, packetId);
                    }
                    // Zero-length property block, which MQTT 5 requires in every PUBLISH even when
                    // no properties are sent.
                    WriteVariableByteInteger(ms, 0);
                    if (bytes.Length > 0)
                    {
                        ms.Write(bytes, 0, bytes.Length);
                    }

                    // Fixed header: type 3 in the high nibble, QoS in bits 1-2 and retain in bit
                    // 0. For example, QoS 1 without retain gives 0x32, and QoS 0 with retain gives
                    // 0x31.
                    int header = 0x30 | (qos << 1) | (retain ? 1 : 0);
                    SendPacket(stream, header, ms.ToArray());
                }
            }
            catch
            {
                // A failed write leaves no waiter behind; the original exception is still rethrown
                // to the caller.
                if (pendingAcknowledgement != null)
                {
                    lock (_outgoingPublishAckLock)
                    {
                        _pendingOutgoingPublishAcks.Remove(packetId);
                    }
                }

                throw;
            }

            return packetId;
        }

        /// <summary>
        /// Body of the background thread. Each pass is one connection attempt. Any exception ends
        /// that attempt, and the finally block classifies the failure, closes the transport and
        /// logs before the reconnect delay.
        /// </summary>
        private void ConnectionLoop()
        {
            while (!_stopping)
            {
                Exception failure = null;
                try
                {
                    ConnectAndReadLoop();
                }
                catch (Exception ex)
                {
                    failure = ex;
                    if (!_stopping)
                    {
                        Logger.Error("MQTT_CONN_FAILED " + BuildConnectionStateForLog(), ex);
                    }
                }
                finally
                {
                    // Must run before CloseConnection, because CloseConnection clears
                    // _activeReady. Evaluated afterwards, a failure of a fully ready connection
                    // would also look like an early resumed-session failure.
                    EvaluatePoisonedSessionFailure(failure);
                    CloseConnection();
                    Logger.Info("MQTT_CONN_CLOSED " + BuildConnectionStateForLog() + ", Stopping=" + _stopping.ToString().ToLowerInvariant());
                }

                if (!_stopping)
                {
                    SleepBeforeReconnect();
                }
            }
        }

        /// <summary>
        /// Performs one full connection. It resets per-connection state, opens the transport, sends
        /// CONNECT and waits for CONNACK, subscribes and waits for SUBACK, publishes the online
        /// message, then reads packets until stopping. It returns normally only when stopping;
        /// every other ending surfaces as an exception to ConnectionLoop.
        /// </summary>
        private void ConnectAndReadLoop()
        {
            Uri uri = ParseBrokerUri(_brokerUri);
            bool websocket = string.Equals(uri.Scheme, "ws", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(uri.Scheme, "wss", StringComparison.OrdinalIgnoreCase);

            // uri.Port is used when positive; otherwise the default is 80 for ws or wss and 1883
            // for mqtt or tcp.
            int port = uri.Port > 0 ? uri.Port : (websocket ? 80 : 1883);

            _activeConnectionId = System.Threading.Interlocked.Increment(ref _connectionSequence);
            _connectionStartedUtc = DateTime.UtcNow;
            _activeConnAckUtc = DateTime.MinValue;
            // Recovery clean start is used once. The exchange reads and clears the pending flag,
            // so the next reconnect returns to the persistent session. It is only taken when
            // persistent sessions and auto-recovery are both on, thanks to short-circuit
            // evaluation.
            _activeSessionRecoveryAttempt = !_cleanSession && _autoRecoverPoisonedSession &&
                                            System.Threading.Interlocked.Exchange(ref _cleanStartRecoveryPending, 0) == 1;
            _activeCleanStart = _cleanSession || _activeSessionRecoveryAttempt;
            _activeConnAckAccepted = false;
            _activeSessionPresent = false;
            _activeSubAckObserved = false;
            _activeDisconnectReceived = false;
            _activeReady = false;
            _lastHealthLogUtc = _connectionStartedUtc;
            _lastWriteUtc = DateTime.MinValue;
            _lastPacketUtc = DateTime.MinValue;
            _lastPingUtc = DateTime.MinValue;
            _lastPingResponseUtc = DateTime.MinValue;
            _pingOutstanding = false;
            // Counters restart at zero so health lines describe only the current connection.
            System.Threading.Interlocked.Exchange(ref _receivedPublishCount, 0L);
            System.Threading.Interlocked.Exchange(ref _persistedPublishCount, 0L);
            System.Threading.Interlocked.Exchange(ref _rejectedPublishCount, 0L);
            System.Threading.Interlocked.Exchange(ref _duplicatePublishCount, 0L);
            System.Threading.Interlocked.Exchange(ref _pingRequestCount, 0L);
            System.Threading.Interlocked.Exchange(ref _pingResponseCount, 0L);

            Logger.Info("MQTT_CONN_START ConnectionId=" + _activeConnectionId.ToString() +
                ", Transport=" + (websocket ? "websocket" : "tcp") +
                ", Host=" + uri.Host +
                ", Port=" + port.ToString() +
                ", Path=" + (websocket ? uri.PathAndQuery : "") +
                ", ClientId=" + SanitizeLogValue(_clientId, 160) +
                ", CleanStart=" + _activeCleanStart.ToString().ToLowerInvariant() +
                ", SessionExpirySeconds=" + ResolveSessionExpiryIntervalSeconds(_activeCleanStart).ToString() +
                ", KeepAliveSeconds=" + _keepAliveSeconds.ToString() +
                ", ReconnectDelaySeconds=" + _reconnectDelaySeconds.ToString() +
                ", SubscribeQos=" + _subscribeQos.ToString());

            if (_activeSessionRecoveryAttempt)
            {
                Logger.Warn("MQTT_SESSION_RECOVERY_ATTEMPT ConnectionId=" + _activeConnectionId.ToString() +
                    ", CleanStart=true, Reason=REPEATED_EARLY_RESUMED_SESSION_FAILURES, PreviousSessionWillBeDiscarded=true");
            }

            Stream stream;
            if (websocket)
            {
                // Negotiates the mqtt subprotocol and wraps the socket in a Stream, so all packet
                // reading and writing code below works the same for both transports.
                System.Net.WebSockets.ClientWebSocket ws = new System.Net.WebSockets.ClientWebSocket();
                ws.Options.AddSubProtocol("mqtt");
                try
                {
                    ws.ConnectAsync(uri, System.Threading.CancellationToken.None).GetAwaiter().GetResult();
                }
                catch
                {
                    // A socket that failed to connect is disposed here, because no stream wrapper
                    // owns it yet.
                    ws.Dispose();
                    throw;
                }
                stream = new MqttWebSocketStream(ws);
            }
            else
            {
                TcpClient tcpClient = new TcpClient();
                // Stored before Connect, so CloseConnection called from Stop can close the socket
                // while Connect is still blocking.
                _tcpClient = tcpClient;
                if (_stopping) return;
                tcpClient.Connect(uri.Host, port);
                if (_stopping) return;
                NetworkStream networkStream = tcpClient.GetStream();
                // The one-second read timeout makes TryReadPacket return null regularly. That lets
                // the loop send pings and check _stopping. MqttWebSocketStream polls at the same
                // interval.
                networkStream.ReadTimeout = 1000;
                networkStream.WriteTimeout = 10000;
                stream = networkStream;
                Logger.Info("MQTT_TRANSPORT_OPEN ConnectionId=" + _activeConnectionId.ToString() +
                    ", LocalEndpoint=" + tcpClient.Client.LocalEndPoint?.ToString() +
                    ", RemoteEndpoint=" + tcpClient.Client.RemoteEndPoint?.ToString());
            }

            // Published only once the transport is open; from here on, publishers and
            // CloseConnection can see this connection's stream.
            _stream = stream;
            if (websocket)
            {
                Logger.Info("MQTT_TRANSPORT_OPEN ConnectionId=" + _activeConnectionId.ToString() +
                    ", RemoteEndpoint=" + uri.Host + ":" + port.ToString() + ", Path=" + uri.PathAndQuery);
            }
            if (_stopping) return;
            _lastWriteUtc = DateTime.UtcNow;
            _lastPacketUtc = DateTime.UtcNow;
            _pingOutstanding = false;

            // CONNECT must be answered by CONNACK before SUBSCRIBE; WaitForConnAck throws on
            // rejection or after ten seconds.
            SendConnect(stream, _activeCleanStart);
            WaitForConnAck(stream);
            if (_stopping) return;

            // Returns 0 when there are no topic filters, and then no SUBACK is awaited.
            ushort subscribePacketId = Subscribe(stream);
            if (subscribePacketId != 0)
            {
                WaitForSubAck(stream, subscribePacketId);
            }

            // Sent through Publish before _activeReady is set; a write failure here fails the
            // whole attempt.
            PublishOnline();
            _activeReady = true;
            // Reaching ready shows the session is usable, so earlier early-failure timestamps stop
            // counting toward recovery.
            ResetPoisonedSessionFailureHistory();
            Logger.Info("MQTT_READY ConnectionId=" + _activeConnectionId.ToString() +
                ", ClientId=" + SanitizeLogValue(_clientId, 160) + ", Topics=" + string.Join(",", _topicFilters));
            if (_activeSessionRecoveryAttempt)
            {
                Logger.Warn("MQTT_SESSION_RECOVERY_SUCCEEDED ConnectionId=" + _activeConnectionId.ToString() +
                    ", CleanStart=true, PersistentModeRestoredOnNextReconnect=true, OfflineMessagesFromPreviousSessionMayHaveBeenDiscarded=true");
            }

            while (!_stopping)
            {
                // Returns null on an idle read timeout; pings and health logging still run on
                // every pass, whether or not a packet arrived.
                MqttPacket packet = TryReadPacket(stream);
                if (packet != null)
                {
                    MarkPacketReceived();
                    HandlePacket(packet);
                }

                SendPingIfNeeded(stream);
                LogHealthIfNeeded();
            }
        }

        /// <summary>
        /// Accepts only absolute URIs with the schemes mqtt, tcp, ws or wss, compared
        /// case-insensitively. Anything else throws InvalidOperationException, which fails the
        /// attempt and is retried after the delay.
        /// </summary>
        private static Uri ParseBrokerUri(string brokerUri)
        {
            if (string.IsNullOrWhiteSpace(brokerUri))
            {
                throw new InvalidOperationException("MQTT BrokerUri is empty.");
            }

            Uri uri;
            if (!Uri.TryCreate(brokerUri, UriKind.Absolute, out uri))
            {
                throw new InvalidOperationException("MQTT BrokerUri is invalid: " + brokerUri);
            }

            if (!string.Equals(uri.Scheme, "mqtt", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(uri.Scheme, "tcp", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(uri.Scheme, "ws", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(uri.Scheme, "wss", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Only mqtt://, tcp://, ws:// or wss:// BrokerUri is supported: " + brokerUri);
            }

            return uri;
        }

        /// <summary>
        /// Waits up to ten seconds for a CONNACK. Other packets and CONNACKs shorter than three
        /// bytes are read and dropped. Byte 0 bit 0 is SessionPresent and byte 1 is the reason
        /// code: 0 accepts, and anything else throws after logging.
        /// </summary>
        private void WaitForConnAck(Stream stream)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (!_stopping && DateTime.UtcNow < deadline)
            {
                MqttPacket packet = TryReadPacket(stream);
                if (packet != null && packet.Type == PacketTypeConnAck && packet.Payload.Length >= 3)
                {
                    byte reasonCode = packet.Payload[1];
                    bool sessionPresent = (packet.Payload[0] & 0x01) != 0;
                    if (reasonCode == 0)
                    {
                        Logger.Info("MQTT_CONNACK ConnectionId=" + _activeConnectionId.ToString() +
                            ", Success=true, SessionPresent=" + sessionPresent.ToString().ToLowerInvariant() +
                            ", ReasonCode=" + FormatReasonCode(reasonCode) +
                            ", ElapsedMs=" + ElapsedMilliseconds(_connectionStartedUtc).ToString());
                        _activeConnAckAccepted = true;
                        _activeSessionPresent = sessionPresent;
                        _activeConnAckUtc = DateTime.UtcNow;
                        return;
                    }

                    // Per GetConnAckReasonName these are BadUserNameOrPassword and NotAuthorized.
                    // The event fires before the exception, and the connection loop still keeps
                    // retrying afterwards.
                    if (reasonCode == 0x86 || reasonCode == 0x87)
                    {
                        if (System.Threading.Interlocked.Exchange(ref _authenticationFailureSignaled, 1) == 0)
                        {
                            EventHandler handler = AuthenticationFailed;
                            if (handler != null)
                            {
                                handler(this, EventArgs.Empty);
                            }
                        }
                    }

                    Logger.Warn("MQTT_CONNACK ConnectionId=" + _activeConnectionId.ToString() +
                        ", Success=false, SessionPresent=" + sessionPresent.ToString().ToLowerInvariant() +
                        ", ReasonCode=" + FormatReasonCode(reasonCode) +
                        ", Reason=" + GetConnAckReasonName(reasonCode));
                    throw new InvalidOperationException("MQTT CONNACK rejected. ReturnCode=" + reasonCode.ToString());
                }
            }

            throw new TimeoutException("Timed out waiting for MQTT CONNACK.");
        }

        /// <summary>
        /// Sends one SUBSCRIBE for all topic filters. Each filter is followed by a single options
        /// byte holding only the requested QoS, so other subscription options stay at zero.
        /// </summary>
        private ushort Subscribe(Stream stream)
        {
            if (_topicFilters.Length == 0)
            {
                return 0;
            }

            ushort packetId = NextPacketId();
            using (MemoryStream body = new MemoryStream())
            {
                WriteUInt16(body, packetId);
                WriteVariableByteInteger(body, 0);
                foreach (string topicFilter in _topicFilters)
                {
                    WriteString(body, topicFilter);
                    body.WriteByte((byte)_subscribeQos);
                }

                // SUBSCRIBE requires the fixed-header flags 0010, which gives the header byte
                // 0x82.
                SendPacket(stream, PacketTypeSubscribe << 4 | 0x02, body.ToArray());
            }

            Logger.Info("MQTT_SUBSCRIBE_SENT ConnectionId=" + _activeConnectionId.ToString() +
                ", PacketId=" + packetId.ToString() +
                ", Qos=" + _subscribeQos.ToString() +
                ", Topics=" + string.Join(",", _topicFilters));
            return packetId;
        }

        /// <summary>
        /// Packets arriving before the SUBACK, such as publishes of a resumed session, are handled
        /// normally. A SUBACK for a different packet id makes HandleSubAck return false, and
        /// waiting goes on. A rejected SUBACK with the matching id throws.
        /// </summary>
        private void WaitForSubAck(Stream stream, ushort expectedPacketId)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(SubscriptionAckTimeoutSeconds);
            while (!_stopping && DateTime.UtcNow < deadline)
            {
                MqttPacket packet = TryReadPacket(stream);
                if (packet != null)
                {
                    MarkPacketReceived();
                    if (packet.Type == PacketTypeSubAck)
                    {
                        // Set as soon as any SUBACK arrives. EvaluatePoisonedSessionFailure counts
                        // only failures that happen before this point.
                        _activeSubAckObserved = true;
                        if (HandleSubAck(packet, expectedPacketId, true))
                        {
                            return;
                        }
                    }
                    else
                    {
                        HandlePacket(packet);
                    }
                }
            }

            throw new TimeoutException("Timed out waiting for MQTT SUBACK. PacketId=" + expectedPacketId.ToString());
        }

        /// <summary>
        /// Builds an MQTT 5 CONNECT in this order: protocol name and level 5, connect flags,
        /// keep-alive, properties, client id, then will properties, topic and payload when presence
        /// is set, then user name and password. The broker reads the payload fields by position
        /// according to the flags, so this order and these flags must stay in step.
        /// </summary>
        private void SendConnect(Stream stream, bool cleanStart)
        {
            using (MemoryStream body = new MemoryStream())
            {
                WriteString(body, "MQTT");
                body.WriteByte(5);

                byte flags = 0;
                if (!string.IsNullOrEmpty(_username)) flags |= 0x80;
                if (!string.IsNullOrEmpty(_password)) flags |= 0x40;
                // 0x0C sets the will flag (0x04) and will QoS 1 (0x08); will retain stays clear.
                if (_presence != null) flags |= 0x0C;
                if (cleanStart) flags |= 0x02;
                body.WriteByte(flags);
                WriteUInt16(body, (ushort)_keepAliveSeconds);
                WriteConnectProperties(body, cleanStart);
                WriteString(body, _clientId);

                if (_presence != null)
                {
                    // Empty will property block, which MQTT 5 places before the will topic.
                    WriteVariableByteInteger(body, 0);
                    WriteString(body, _presence.LwtTopic);
                    WriteBinary(body, Encoding.UTF8.GetBytes(_presence.Payload ?? ""));
                }

                if (!string.IsNullOrEmpty(_username))
                {
                    WriteString(body, _username);
                }

                if (!string.IsNullOrEmpty(_password))
                {
                    WriteBinary(body, Encoding.UTF8.GetBytes(_password));
                }

                SendPacket(stream, PacketTypeConnect << 4, body.ToArray());
            }
        }

        /// <summary>
        /// Publishes the presence payload on the online topic at QoS 1 without waiting for its
        /// PUBACK. Without presence settings it does nothing.
        /// </summary>
        private void PublishOnline()
        {
            if (_presence == null)
            {
                return;
            }

            Publish(_presence.OnlineTopic, _presence.Payload, 1, false);
            Logger.Info("MQTT_ONLINE_PUBLISHED ConnectionId=" + _activeConnectionId.ToString() + ", Topic=" + _presence.OnlineTopic);
        }

        /// <summary>
        /// Sends a bare DISCONNECT with no body, which MQTT 5 reads as a normal disconnection. It
        /// does nothing when no stream is open.
        /// </summary>
        private void SendDisconnect()
        {
            Stream stream = _stream;
            if (stream == null)
            {
                return;
            }

            SendPacket(stream, PacketTypeDisconnect << 4, new byte[0]);
        }

        /// <summary>
        /// Throws when a PINGREQ has gone unanswered for more than twice the keep-alive, for
        /// example 120 seconds with a 60-second keep-alive. Otherwise it pings once nothing has
        /// been written for half the keep-alive, but at least 5 seconds. That is 30 seconds for 60,
        /// and 5 for the minimum of 5. Any write resets the idle clock.
        /// </summary>
        private void SendPingIfNeeded(Stream stream)
        {
            DateTime now = DateTime.UtcNow;
            if (_pingOutstanding && (now - _lastPingUtc).TotalSeconds > _keepAliveSeconds * 2)
            {
                throw new IOException("MQTT ping response timed out.");
            }

            int interval = Math.Max(5, _keepAliveSeconds / 2);
            if ((now - _lastWriteUtc).TotalSeconds < interval)
            {
                return;
            }

            SendPacket(stream, PacketTypePingReq << 4, new byte[0]);
            _lastPingUtc = DateTime.UtcNow;
            _pingOutstanding = true;
            System.Threading.Interlocked.Increment(ref _pingRequestCount);
        }

        private void SendPubAck(ushort packetId)
        {
            SendPublishAcknowledgement(PacketTypePubAck, 0, packetId);
        }

        private void SendPubRec(ushort packetId)
        {
            SendPublishAcknowledgement(PacketTypePubRec, 0, packetId);
        }

        private void SendPubComp(ushort packetId)
        {
            SendPublishAcknowledgement(PacketTypePubComp, 0, packetId);
        }

        /// <summary>
        /// Writes the packet id, reason code 0 and an empty property length, a four-byte body
        /// meaning success. flags is 0 for the three acknowledgement types used here.
        /// </summary>
        private void SendPublishAcknowledgement(int packetType, int flags, ushort packetId)
        {
            Stream stream = _stream;
            if (stream == null)
            {
                throw new IOException("MQTT is not connected.");
            }

            byte[] body = new byte[4];
            body[0] = (byte)(packetId >> 8);
            body[1] = (byte)(packetId & 0xff);
            body[2] = 0;
            body[3] = 0;
            SendPacket(stream, packetType << 4 | flags, body);
        }

        /// <summary>
        /// 0x11 is the Session Expiry Interval property, followed by a four-byte value. When the
        /// resolved value is 0 the property is left out and only a zero length byte is written. A
        /// persistent connection with configured 0 writes 0x11 FF FF FF FF.
        /// </summary>
        private void WriteConnectProperties(Stream body, bool cleanStart)
        {
            uint sessionExpiry = ResolveSessionExpiryIntervalSeconds(cleanStart);
            using (MemoryStream properties = new MemoryStream())
            {
                if (sessionExpiry > 0)
                {
                    properties.WriteByte(0x11);
                    WriteUInt32(properties, sessionExpiry);
                }

                WriteVariableByteInteger(body, (int)properties.Length);
                byte[] bytes = properties.ToArray();
                if (bytes.Length > 0)
                {
                    body.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// The remaining length is encoded outside the lock. Header, length, body and Flush are
        /// then written as one unit. MqttWebSocketStream sends only on Flush, so each packet
        /// becomes exactly one binary message.
        /// </summary>
        private void SendPacket(Stream stream, int header, byte[] body)
        {
            if (stream == null)
            {
                throw new IOException("MQTT stream is not connected.");
            }

            byte[] remainingLength = EncodeRemainingLength(body == null ? 0 : body.Length);
            lock (_writeLock)
            {
                stream.WriteByte((byte)header);
                stream.Write(remainingLength, 0, remainingLength.Length);
                if (body != null && body.Length > 0)
                {
                    stream.Write(body, 0, body.Length);
                }
                stream.Flush();
                _lastWriteUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Publishes and PUBRELs are counted as incoming operations so Stop can wait for them.
        /// PUBACK, SUBACK, PINGRESP and DISCONNECT have their own handling. Any other type is only
        /// logged.
        /// </summary>
        private void HandlePacket(MqttPacket packet)
        {
            if (packet.Type == PacketTypePublish)
            {
                BeginIncomingOperation();
                try
                {
                    HandlePublish(packet);
                }
                finally
                {
                    EndIncomingOperation();
                }
                return;
            }

            if (packet.Type == PacketTypePubRel)
            {
                BeginIncomingOperation();
                try
                {
                    HandlePubRel(packet);
                }
                finally
                {
                    EndIncomingOperation();
                }
                return;
            }

            if (packet.Type == PacketTypeSubAck)
            {
                HandleSubAck(packet, 0, false);
                return;
            }

            if (packet.Type == PacketTypePubAck)
            {
                LogOutgoingPublishAcknowledgement(packet);
                return;
            }

            if (packet.Type == PacketTypePingResp)
            {
                _lastPingResponseUtc = DateTime.UtcNow;
                System.Threading.Interlocked.Increment(ref _pingResponseCount);
                return;
            }

            if (packet.Type == PacketTypeDisconnect)
            {
                HandleDisconnect(packet);
                return;
            }

            Logger.Info("MQTT_PACKET_RX ConnectionId=" + _activeConnectionId.ToString() + ", Type=" + packet.Type.ToString() + ", Bytes=" + (packet.Payload == null ? 0 : packet.Payload.Length).ToString());
        }

        /// <summary>
        /// Parses an incoming PUBLISH, builds the application message and passes it on. QoS 1 is
        /// acknowledged only after persistence, and QoS 2 goes through HandleQos2Publish.
        /// Properties are skipped unread.
        /// </summary>
        private void HandlePublish(MqttPacket packet)
        {
            // The low nibble of the fixed header holds DUP (bit 3), QoS (bits 1-2) and RETAIN (bit
            // 0). For example, 0x3B gives DUP true, QoS 1 and retain true.
            int header = packet.Header & 0x0F;
            int qos = (header >> 1) & 0x03;
            bool duplicate = (header & 0x08) != 0;
            bool retain = (header & 0x01) != 0;
            int offset = 0;

            string topic = ReadString(packet.Payload, ref offset);
            ushort packetIdentifier = 0;
            if (qos > 0)
            {
                packetIdentifier = ReadUInt16(packet.Payload, ref offset);
            }

            // The property block is only skipped. Its length is checked first so a corrupt length
            // throws instead of moving the offset past the payload.
            int propertiesLength = ReadVariableByteInteger(packet.Payload, ref offset);
            if (offset + propertiesLength > packet.Payload.Length)
            {
                throw new IOException("Invalid MQTT publish properties length.");
            }
            offset += propertiesLength;

            // QoS 3 is caught only after parsing. Such a message is dropped and never
            // acknowledged.
            if (qos > 2)
            {
                Logger.Warn("MQTT publish has invalid QoS. Qos=" + qos.ToString() + ", Topic=" + topic);
                return;
            }

            // Everything after the properties is the application payload; an empty payload gives
            // an empty array.
            byte[] messagePayload = new byte[Math.Max(0, packet.Payload.Length - offset)];
            if (messagePayload.Length > 0)
            {
                Buffer.BlockCopy(packet.Payload, offset, messagePayload, 0, messagePayload.Length);
            }

            MqttApplicationMessage message = new MqttApplicationMessage();
            message.Topic = topic;
            message.Payload = messagePayload;
            message.QualityOfServiceLevel = qos;
            message.Retain = retain;
            message.Duplicate = duplicate;
            message.PacketIdentifier = packetIdentifier;
            message.ConnectionId = _activeConnectionId;
            // Task id and hash are for log correlation only and do not affect delivery.
            message.DiagnosticTaskId = ExtractTaskId(messagePayload);
            message.DiagnosticPayloadHash = ComputePayloadHash(messagePayload);

            System.Threading.Interlocked.Increment(ref _receivedPublishCount);
            if (duplicate)
            {
                System.Threading.Interlocked.Increment(ref _duplicatePublishCount);
            }

            Logger.Info("MQTT_PUBLISH_RX " + BuildMessageStateForLog(message) + ", Bytes=" + messagePayload.Length.ToString());

            if (qos == 2)
            {
                HandleQos2Publish(packetIdentifier, duplicate, message);
                return;
            }

            MqttReceiveResult result = PersistApplicationMessageToInbox(message);
            // PUBACK goes out only after the handler accepted the message, so a crash before this
            // point leads to redelivery instead of loss.
            if (qos == 1 && result.AcceptedToInbox)
            {
                SendPubAck(packetIdentifier);
                Logger.Info("MQTT_ACK_SENT " + BuildMessageStateForLog(message) + ", Type=PUBACK, InboxPersisted=true");
                return;
            }

            // Throwing drops the connection without PUBACK, so the broker can deliver this message
            // again on the next connection instead of it being acknowledged unstored.
            if (qos == 1)
            {
                Logger.Warn("MQTT_ACK_WITHHELD " + BuildMessageStateForLog(message) + ", Type=PUBACK, Reason=" + SanitizeLogValue(result.ErrorCode, 160) + ", Action=DISCONNECT_FOR_ORDERED_REDELIVERY");
                throw new IOException("MQTT inbox persistence failed. ErrorCode=" + SanitizeLogValue(result.ErrorCode, 160));
            }

            // A QoS 0 message has no acknowledgement to withhold, so a failed persistence is only
            // logged.
            if (qos == 0 && !result.AcceptedToInbox)
            {
                Logger.Warn("MQTT_QOS0_DELIVERY_FAILED " + BuildMessageStateForLog(message) + ", ErrorCode=" + SanitizeLogValue(result.ErrorCode, 160) + ", RedeliveryUnavailable=true");
            }
        }

        /// <summary>
        /// A non-DUP publish first forgets any stale record with the same id, because ids are
        /// reused. A DUP whose id is still recorded skips the handler and only repeats PUBREC. A
        /// persistence failure throws before PUBREC, leaving the message to be delivered again.
        /// </summary>
        private void HandleQos2Publish(ushort packetId, bool duplicate, MqttApplicationMessage message)
        {
            bool alreadyPersisted;
            lock (_incomingQos2Lock)
            {
                if (!duplicate)
                {
                    _persistedIncomingQos2.Remove(packetId);
                }

                alreadyPersisted = _persistedIncomingQos2.Contains(packetId);
            }

            if (!alreadyPersisted)
            {
                MqttReceiveResult result = PersistApplicationMessageToInbox(message);
                if (!result.AcceptedToInbox)
                {
                    Logger.Warn("MQTT_ACK_WITHHELD " + BuildMessageStateForLog(message) + ", Type=PUBREC, Reason=" + SanitizeLogValue(result.ErrorCode, 160) + ", Action=DISCONNECT_FOR_ORDERED_REDELIVERY");
                    throw new IOException("MQTT QoS 2 inbox persistence failed. ErrorCode=" + SanitizeLogValue(result.ErrorCode, 160));
                }

                lock (_incomingQos2Lock)
                {
                    _persistedIncomingQos2.Add(packetId);
                }
            }
            else
            {
                Logger.Info("MQTT_QOS2_DUPLICATE " + BuildMessageStateForLog(message) + ", Action=PUBREC_WITHOUT_REDISPATCH");
            }

            SendPubRec(packetId);
            Logger.Info("MQTT_ACK_SENT " + BuildMessageStateForLog(message) + ", Type=PUBREC");
        }

        /// <summary>
        /// Releases the id and always answers PUBCOMP, so the broker can complete the exchange. An
        /// id not in the set, such as one recorded by an earlier instance of this class, is only
        /// logged.
        /// </summary>
        private void HandlePubRel(MqttPacket packet)
        {
            if (packet.Payload == null || packet.Payload.Length < 2)
            {
                throw new IOException("Invalid MQTT PUBREL packet.");
            }

            int offset = 0;
            ushort packetId = ReadUInt16(packet.Payload, ref offset);
            bool known;
            lock (_incomingQos2Lock)
            {
                known = _persistedIncomingQos2.Remove(packetId);
            }

            if (!known)
            {
                Logger.Warn("MQTT PUBREL received for an unknown packet identifier. PacketId=" + packetId.ToString());
            }

            SendPubComp(packetId);
            Logger.Info("MQTT_ACK_SENT ConnectionId=" + _activeConnectionId.ToString() + ", PacketId=" + packetId.ToString() + ", Type=PUBCOMP");
        }

        /// <summary>
        /// Calls the handler synchronously on the reader thread and turns every outcome into a
        /// result. A missing handler, a missing ReceiveResult and a thrown exception all become
        /// retryable failures, so the caller withholds the acknowledgement.
        /// </summary>
        private MqttReceiveResult PersistApplicationMessageToInbox(MqttApplicationMessage message)
        {
            EventHandler<MqttApplicationMessageEventArgs> handler = ApplicationMessageReceived;
            if (handler == null)
            {
                System.Threading.Interlocked.Increment(ref _rejectedPublishCount);
                Logger.Warn("MQTT_INBOX_RESULT " + BuildMessageStateForLog(message) + ", InboxPersisted=false, ErrorCode=NO_APPLICATION_HANDLER");
                return MqttReceiveResult.Retryable("NO_APPLICATION_HANDLER", "No MQTT application message handler is registered.");
            }

            MqttApplicationMessageEventArgs args = new MqttApplicationMessageEventArgs(message);
            try
            {
                handler(this, args);
                MqttReceiveResult result = args.ReceiveResult ?? MqttReceiveResult.Retryable("INBOX_RESULT_MISSING", "The MQTT handler returned no inbox result.");
                if (result.AcceptedToInbox)
                {
                    System.Threading.Interlocked.Increment(ref _persistedPublishCount);
                }
                else
                {
                    System.Threading.Interlocked.Increment(ref _rejectedPublishCount);
                }

                Logger.Info("MQTT_INBOX_RESULT " + BuildMessageStateForLog(message) + ", InboxPersisted=" + result.AcceptedToInbox.ToString().ToLowerInvariant() + ", ErrorCode=" + SanitizeLogValue(result.ErrorCode, 160));
                return result;
            }
            catch (Exception ex)
            {
                System.Threading.Interlocked.Increment(ref _rejectedPublishCount);
                Logger.Error("MQTT_INBOX_HANDLER_FAILED " + BuildMessageStateForLog(message) + ", InboxPersisted=false, ErrorCode=INBOX_HANDLER_EXCEPTION", ex);
                return MqttReceiveResult.Retryable("INBOX_HANDLER_EXCEPTION", ex.Message);
            }
        }

        /// <summary>
        /// Reads the packet id, skips properties and collects one reason code per filter; codes 0-2
        /// are granted QoS and higher codes are refusals. With an expected id, a mismatch returns
        /// false, while a matching SUBACK with any refusal or a wrong count throws. An unexpected
        /// SUBACK passes the id check, so a bad one always throws.
        /// </summary>
        private bool HandleSubAck(MqttPacket packet, ushort expectedPacketId, bool expected)
        {
            // The smallest valid SUBACK has four bytes: a two-byte packet id, a one-byte property
            // length and at least one reason code.
            if (packet.Payload == null || packet.Payload.Length < 4)
            {
                throw new IOException("Invalid MQTT SUBACK packet.");
            }

            int offset = 0;
            ushort packetId = ReadUInt16(packet.Payload, ref offset);
            int propertiesLength = ReadVariableByteInteger(packet.Payload, ref offset);
            if (propertiesLength < 0 || offset > packet.Payload.Length - propertiesLength)
            {
                throw new IOException("Invalid MQTT SUBACK properties length.");
            }
            offset += propertiesLength;

            List<byte> reasonCodes = new List<byte>();
            bool allGranted = true;
            while (offset < packet.Payload.Length)
            {
                byte reasonCode = packet.Payload[offset++];
                reasonCodes.Add(reasonCode);
                if (reasonCode > 2)
                {
                    allGranted = false;
                }
            }

            bool packetIdMatches = !expected || packetId == expectedPacketId;
            bool countMatches = reasonCodes.Count == _topicFilters.Length;
            bool success = packetIdMatches && countMatches && allGranted;
            string logLine = "MQTT_SUBACK ConnectionId=" + _activeConnectionId.ToString() +
                ", PacketId=" + packetId.ToString() +
                ", ExpectedPacketId=" + (expected ? expectedPacketId.ToString() : "none") +
                ", Success=" + success.ToString().ToLowerInvariant() +
                ", ReasonCodes=" + FormatSubAckReasonCodes(reasonCodes) +
                ", Topics=" + string.Join(",", _topicFilters);

            if (!success)
            {
                Logger.Warn(logLine);
                if (packetIdMatches)
                {
                    throw new InvalidOperationException("MQTT subscription was rejected or incompletely acknowledged. PacketId=" + packetId.ToString() + ", ReasonCodes=" + FormatSubAckReasonCodes(reasonCodes));
                }

                return false;
            }

            Logger.Info(logLine);
            return true;
        }

        /// <summary>
        /// A two-byte PUBACK has no reason code and counts as 0, success. Codes below 0x80 succeed.
        /// Passing acknowledgementReceived true makes the waiter raise MqttPublishRejectedException
        /// instead of IOException when the broker refuses.
        /// </summary>
        private void LogOutgoingPublishAcknowledgement(MqttPacket packet)
        {
            if (packet.Payload == null || packet.Payload.Length < 2)
            {
                Logger.Warn("MQTT_PUBLISH_ACK_RX ConnectionId=" + _activeConnectionId.ToString() + ", Valid=false, Reason=PACKET_TOO_SHORT");
                return;
            }

            int offset = 0;
            ushort packetId = ReadUInt16(packet.Payload, ref offset);
            byte reasonCode = offset < packet.Payload.Length ? packet.Payload[offset] : (byte)0;
            PendingPublishAcknowledgement pending = null;
            lock (_outgoingPublishAckLock)
            {
                _pendingOutgoingPublishAcks.TryGetValue(packetId, out pending);
            }

            if (pending != null)
            {
                pending.Complete(reasonCode < 0x80, reasonCode, reasonCode < 0x80 ? "" : "Broker rejected the MQTT publish.", true);
            }

            Logger.Info("MQTT_PUBLISH_ACK_RX ConnectionId=" + _activeConnectionId.ToString() +
                ", PacketId=" + packetId.ToString() +
                ", ReasonCode=" + FormatReasonCode(reasonCode) +
                ", Tracked=" + (pending != null).ToString().ToLowerInvariant());
        }

        /// <summary>
        /// Records that the broker ended the session, which excludes this failure from
        /// poisoned-session counting. It then throws to end the attempt, and ConnectionLoop
        /// reconnects after the delay.
        /// </summary>
        private void HandleDisconnect(MqttPacket packet)
        {
            _activeDisconnectReceived = true;
            byte reasonCode = packet.Payload != null && packet.Payload.Length > 0 ? packet.Payload[0] : (byte)0;
            string reason = GetDisconnectReasonName(reasonCode);
            Logger.Warn("MQTT_DISCONNECT_RX " + BuildConnectionStateForLog() + ", ReasonCode=" + FormatReasonCode(reasonCode) + ", Reason=" + reason);
            throw new IOException("MQTT broker sent DISCONNECT. ReasonCode=" + FormatReasonCode(reasonCode) + ", Reason=" + reason);
        }

        /// <summary>
        /// Any packet shows the broker is alive, so an outstanding ping no longer counts toward the
        /// ping timeout.
        /// </summary>
        private void MarkPacketReceived()
        {
            _lastPacketUtc = DateTime.UtcNow;
            _pingOutstanding = false;
        }

        /// <summary>
        /// Called on every pass of the read loop but logs at most once per
        /// DiagnosticHeartbeatSeconds.
        /// </summary>
        private void LogHealthIfNeeded()
        {
            DateTime now = DateTime.UtcNow;
            if ((now - _lastHealthLogUtc).TotalSeconds < DiagnosticHeartbeatSeconds)
            {
                return;
            }

            _lastHealthLogUtc = now;
            Logger.Info("MQTT_HEALTH " + BuildConnectionStateForLog());
        }

        /// <summary>
        /// Age and elapsed fields show -1 for timestamps not set in this connection, such as no
        /// ping response yet.
        /// </summary>
        private string BuildConnectionStateForLog()
        {
            return "ConnectionId=" + _activeConnectionId.ToString() +
                ", ConnectedSeconds=" + ElapsedSeconds(_connectionStartedUtc).ToString() +
                ", LastPacketAgeSeconds=" + AgeSeconds(_lastPacketUtc).ToString() +
                ", LastWriteAgeSeconds=" + AgeSeconds(_lastWriteUtc).ToString() +
                ", LastPingResponseAgeSeconds=" + AgeSeconds(_lastPingResponseUtc).ToString() +
                ", PingOutstanding=" + _pingOutstanding.ToString().ToLowerInvariant() +
                ", RxPublish=" + System.Threading.Interlocked.Read(ref _receivedPublishCount).ToString() +
                ", InboxPersisted=" + System.Threading.Interlocked.Read(ref _persistedPublishCount).ToString() +
                ", InboxPersistFailed=" + System.Threading.Interlocked.Read(ref _rejectedPublishCount).ToString() +
                ", Duplicates=" + System.Threading.Interlocked.Read(ref _duplicatePublishCount).ToString() +
                ", PingReq=" + System.Threading.Interlocked.Read(ref _pingRequestCount).ToString() +
                ", PingResp=" + System.Threading.Interlocked.Read(ref _pingResponseCount).ToString();
        }

        /// <summary>
        /// Builds the fields that identify one message in log lines; values taken from the payload
        /// or broker are cleaned and shortened first.
        /// </summary>
        private static string BuildMessageStateForLog(MqttApplicationMessage message)
        {
            if (message == null)
            {
                return "ConnectionId=0, Topic=, TaskId=, PacketId=0";
            }

            return "ConnectionId=" + message.ConnectionId.ToString() +
                ", Topic=" + SanitizeLogValue(message.Topic, 240) +
                ", TaskId=" + SanitizeLogValue(message.DiagnosticTaskId, 160) +
                ", PacketId=" + message.PacketIdentifier.ToString() +
                ", Qos=" + message.QualityOfServiceLevel.ToString() +
                ", Dup=" + message.Duplicate.ToString().ToLowerInvariant() +
                ", Retain=" + message.Retain.ToString().ToLowerInvariant() +
                ", PayloadHash=" + SanitizeLogValue(message.DiagnosticPayloadHash, 32);
        }

        /// <summary>
        /// Parses the payload as a JSON object and returns its top-level task_id, matched
        /// case-insensitively and cleaned to at most 160 characters. Empty payloads, arrays, scalar
        /// JSON and objects without the key give an empty string. Serializer errors of the two
        /// caught types also give an empty string.
        /// </summary>
        internal static string ExtractTaskId(byte[] payload)
        {
            if (payload == null || payload.Length == 0)
            {
                return "";
            }

            try
            {
                string json = Encoding.UTF8.GetString(payload, 0, payload.Length);
                IDictionary<string, object> values = new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(json) as IDictionary<string, object>;
                if (values == null)
                {
                    return "";
                }

                foreach (KeyValuePair<string, object> pair in values)
                {
                    if (string.Equals(pair.Key, "task_id", StringComparison.OrdinalIgnoreCase))
                    {
                        return pair.Value == null ? "" : SanitizeLogValue(Convert.ToString(pair.Value), 160);
                    }
                }
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }

            return "";
        }

        /// <summary>
        /// Returns the first 8 bytes of the SHA-256 digest as 16 lowercase hex characters; null
        /// counts as an empty payload.
        /// </summary>
        internal static string ComputePayloadHash(byte[] payload)
        {
            byte[] bytes = payload ?? new byte[0];
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(bytes);
                StringBuilder builder = new StringBuilder(16);
                for (int i = 0; i < 8; i++)
                {
                    builder.Append(hash[i].ToString("x2"));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Maps MQTT 5 DISCONNECT reason codes to names for logging. Codes not listed give Unknown.
        /// </summary>
        internal static string GetDisconnectReasonName(byte reasonCode)
        {
            switch (reasonCode)
            {
                case 0x00: return "NormalDisconnection";
                case 0x04: return "DisconnectWithWillMessage";
                case 0x80: return "UnspecifiedError";
                case 0x81: return "MalformedPacket";
                case 0x82: return "ProtocolError";
                case 0x87: return "NotAuthorized";
                case 0x89: return "ServerBusy";
                case 0x8B: return "ServerShuttingDown";
                case 0x8D: return "KeepAliveTimeout";
                case 0x8E: return "SessionTakenOver";
                case 0x93: return "ReceiveMaximumExceeded";
                case 0x94: return "TopicAliasInvalid";
                case 0x95: return "PacketTooLarge";
                case 0x97: return "QuotaExceeded";
                case 0x98: return "AdministrativeAction";
                case 0x9C: return "UseAnotherServer";
                case 0x9D: return "ServerMoved";
                default: return "Unknown";
            }
        }

        private static string GetConnAckReasonName(byte reasonCode)
        {
            switch (reasonCode)
            {
                case 0x00: return "Success";
                case 0x80: return "UnspecifiedError";
                case 0x81: return "MalformedPacket";
                case 0x82: return "ProtocolError";
                case 0x84: return "UnsupportedProtocolVersion";
                case 0x85: return "ClientIdentifierNotValid";
                case 0x86: return "BadUserNameOrPassword";
                case 0x87: return "NotAuthorized";
                case 0x88: return "ServerUnavailable";
                case 0x89: return "ServerBusy";
                case 0x8A: return "Banned";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Formats codes for logs; for example, 0x00, 0x01 and 0x87 give "0x00,0x01,0x87", and an
        /// empty list gives "none".
        /// </summary>
        private static string FormatSubAckReasonCodes(IList<byte> reasonCodes)
        {
            if (reasonCodes == null || reasonCodes.Count == 0)
            {
                return "none";
            }

            string[] formatted = new string[reasonCodes.Count];
            for (int i = 0; i < reasonCodes.Count; i++)
            {
                formatted[i] = FormatReasonCode(reasonCodes[i]);
            }

            return string.Join(",", formatted);
        }

        private static string FormatReasonCode(byte reasonCode)
        {
            return "0x" + reasonCode.ToString("X2");
        }

        /// <summary>
        /// A persistent connection never sends 0. A configured 0 becomes uint.MaxValue, which MQTT
        /// 5 treats as never expiring, while for example 3600 stays 3600. A clean-start connection
        /// sends the configured value as is, so 0 leaves the property out.
        /// </summary>
        private uint ResolveSessionExpiryIntervalSeconds(bool cleanStart)
        {
            if (!cleanStart)
            {
                if (_sessionExpiryIntervalSeconds != 0)
                {
                    return _sessionExpiryIntervalSeconds;
                }

                return uint.MaxValue;
            }

            return _sessionExpiryIntervalSeconds;
        }

        /// <summary>
        /// Counts a failure only if every condition holds. Persistent mode and auto-recovery must
        /// be on. The attempt must have resumed a session: CONNACK accepted with SessionPresent and
        /// no clean start. No SUBACK may have been seen, no DISCONNECT received and the connection
        /// never ready. The failure must be a transport exception within five seconds after
        /// CONNACK.
        /// </summary>
        private void EvaluatePoisonedSessionFailure(Exception connectionFailure)
        {
            if (_stopping || !_autoRecoverPoisonedSession || _cleanSession || _activeCleanStart ||
                !_activeConnAckAccepted || !_activeSessionPresent || _activeSubAckObserved ||
                _activeDisconnectReceived || _activeReady || _activeConnAckUtc == DateTime.MinValue ||
                connectionFailure == null || !IsTransportFailure(connectionFailure))
            {
                return;
            }

            long elapsedMs = ElapsedMilliseconds(_activeConnAckUtc);
            if (elapsedMs > PoisonedSessionEarlyFailureSeconds * 1000L)
            {
                return;
            }

            DateTime now = DateTime.UtcNow;
            int failureCount;
            bool scheduled = false;
            lock (_sessionRecoveryLock)
            {
                DateTime windowStart = now.AddSeconds(-PoisonedSessionFailureWindowSeconds);
                // Drops timestamps older than the window, so only failures in the last 30 seconds
                // count toward the threshold.
                while (_poisonedSessionFailuresUtc.Count > 0 && _poisonedSessionFailuresUtc.Peek() < windowStart)
                {
                    _poisonedSessionFailuresUtc.Dequeue();
                }

                _poisonedSessionFailuresUtc.Enqueue(now);
                failureCount = _poisonedSessionFailuresUtc.Count;
                if (failureCount >= PoisonedSessionFailureThreshold)
                {
                    // Clearing means a later recovery needs a fresh run of failures. The exchange
                    // reports scheduled only when the flag was not already set, so the warning is
                    // not repeated.
                    _poisonedSessionFailuresUtc.Clear();
                    scheduled = System.Threading.Interlocked.Exchange(ref _cleanStartRecoveryPending, 1) == 0;
                }
            }

            Logger.Warn("MQTT_SESSION_POISON_SUSPECT ConnectionId=" + _activeConnectionId.ToString() +
                ", SessionPresent=true, FailureCount=" + failureCount.ToString() +
                ", Threshold=" + PoisonedSessionFailureThreshold.ToString() +
                ", WindowSeconds=" + PoisonedSessionFailureWindowSeconds.ToString() +
                ", PostConnAckElapsedMs=" + elapsedMs.ToString() +
                ", FailureType=" + SanitizeLogValue(connectionFailure.GetType().Name, 80));
            if (scheduled)
            {
                Logger.Warn("MQTT_SESSION_RECOVERY_SCHEDULED ConnectionId=" + _activeConnectionId.ToString() +
                    ", NextCleanStart=true, Reason=REPEATED_EARLY_RESUMED_SESSION_FAILURES, OfflineMessagesFromPreviousSessionMayBeDiscarded=true");
            }
        }

        /// <summary>
        /// Called when a connection becomes ready; from then on only new failures count toward
        /// recovery.
        /// </summary>
        private void ResetPoisonedSessionFailureHistory()
        {
            lock (_sessionRecoveryLock)
            {
                _poisonedSessionFailuresUtc.Clear();
            }
        }

        /// <summary>
        /// Walks the inner-exception chain, so, for example, an InvalidOperationException wrapping
        /// a SocketException still counts as a transport failure.
        /// </summary>
        private static bool IsTransportFailure(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }

            if (ex is IOException || ex is SocketException || ex is System.Net.WebSockets.WebSocketException)
            {
                return true;
            }

            return ex.InnerException != null && IsTransportFailure(ex.InnerException);
        }

        /// <summary>
        /// Replaces CR, LF and tab with spaces and trims, so one value cannot split a log line.
        /// Longer text is cut and "..." added, so output can reach maximumLength plus 3 characters.
        /// </summary>
        private static string SanitizeLogValue(string value, int maximumLength)
        {
            string text = (value ?? "").Replace("\r", " ").Replace("\n", " ").Replace("\t", " ").Trim();
            if (text.Length > maximumLength)
            {
                return text.Substring(0, maximumLength) + "...";
            }

            return text;
        }

        /// <summary>
        /// Returns -1 for a timestamp never set, and clamps clock steps backwards to 0.
        /// </summary>
        private static long ElapsedMilliseconds(DateTime startedUtc)
        {
            if (startedUtc == DateTime.MinValue)
            {
                return -1L;
            }

            return Math.Max(0L, (long)(DateTime.UtcNow - startedUtc).TotalMilliseconds);
        }

        private static long ElapsedSeconds(DateTime startedUtc)
        {
            if (startedUtc == DateTime.MinValue)
            {
                return -1L;
            }

            return Math.Max(0L, (long)(DateTime.UtcNow - startedUtc).TotalSeconds);
        }

        private static long AgeSeconds(DateTime timestampUtc)
        {
            if (timestampUtc == DateTime.MinValue)
            {
                return -1L;
            }

            return Math.Max(0L, (long)(DateTime.UtcNow - timestampUtc).TotalSeconds);
        }

        /// <summary>
        /// Paired with EndIncomingOperation in a finally block in HandlePacket, so the count
        /// returns to zero even when handling throws.
        /// </summary>
        private void BeginIncomingOperation()
        {
            lock (_incomingOperationLock)
            {
                _incomingOperations++;
            }
        }

        /// <summary>
        /// PulseAll when the count reaches zero wakes Stop waiting in WaitForIncomingOperations.
        /// </summary>
        private void EndIncomingOperation()
        {
            lock (_incomingOperationLock)
            {
                _incomingOperations--;
                if (_incomingOperations == 0)
                {
                    System.Threading.Monitor.PulseAll(_incomingOperationLock);
                }
            }
        }

        /// <summary>
        /// Monitor.Wait releases the lock while waiting. Returns true once the count reaches zero,
        /// or false if the deadline passes first. A negative timeout acts as zero: it returns at
        /// once, reporting whether anything is in flight.
        /// </summary>
        private bool WaitForIncomingOperations(TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow.Add(timeout < TimeSpan.Zero ? TimeSpan.Zero : timeout);
            lock (_incomingOperationLock)
            {
                while (_incomingOperations > 0)
                {
                    TimeSpan remain = deadline - DateTime.UtcNow;
                    if (remain <= TimeSpan.Zero || !System.Threading.Monitor.Wait(_incomingOperationLock, remain))
                    {
                        return _incomingOperations == 0;
                    }
                }

                return true;
            }
        }

        private int GetIncomingOperationCount()
        {
            lock (_incomingOperationLock)
            {
                return _incomingOperations;
            }
        }

        /// <summary>
        /// Only the first byte may time out quietly. Once a header byte arrives, the length and
        /// body are read in full, and a timeout there propagates and fails the connection.
        /// </summary>
        private MqttPacket TryReadPacket(Stream stream)
        {
            int h = 0;
            try
            {
                h = stream.ReadByte();
            }
            catch (IOException ex)
            {
                if (IsTimeout(ex))
                {
                    return null;
                }

                throw;
            }

            // -1 from ReadByte means the peer closed the stream, which fails the attempt.
            if (h < 0)
            {
                throw new IOException("MQTT broker closed the connection.");
            }

            int length = DecodeRemainingLength(stream);
            byte[] body = ReadExact(stream, length);
            return new MqttPacket { Header = h, Type = (h >> 4) & 0x0F, Payload = body };
        }

        /// <summary>
        /// Sleeps in 250 ms slices so Stop ends the wait quickly; a 5-second delay becomes 20
        /// slices.
        /// </summary>
        private void SleepBeforeReconnect()
        {
            int remain = _reconnectDelaySeconds * 1000;
            while (!_stopping && remain > 0)
            {
                System.Threading.Thread.Sleep(Math.Min(250, remain));
                remain -= 250;
            }
        }

        /// <summary>
        /// Hands out ids under a lock because the reader thread and publisher threads both take
        /// them. After 65535 the counter wraps to 0 and is moved to 1.
        /// </summary>
        private ushort NextPacketId()
        {
            lock (_packetIdLock)
            {
                ushort id = _nextPacketId;
                _nextPacketId++;
                if (_nextPacketId == 0)
                {
                    _nextPacketId = 1;
                }

                return id;
            }
        }

        /// <summary>
        /// Clears the stream and client first so concurrent publishers find no connection. Every
        /// waiting publish fails with 0x80 and acknowledgementReceived false, which the waiter
        /// reports as IOException. Both transports are then closed with errors ignored. A second
        /// call finds nothing left to close.
        /// </summary>
        private void CloseConnection()
        {
            _activeReady = false;
            System.IO.Stream stream = _stream;
            TcpClient tcpClient = _tcpClient;
            _stream = null;
            _tcpClient = null;

            PendingPublishAcknowledgement[] pending;
            lock (_outgoingPublishAckLock)
            {
                pending = new PendingPublishAcknowledgement[_pendingOutgoingPublishAcks.Count];
                _pendingOutgoingPublishAcks.Values.CopyTo(pending, 0);
                _pendingOutgoingPublishAcks.Clear();
            }

            foreach (PendingPublishAcknowledgement acknowledgement in pending)
            {
                acknowledgement.Complete(false, 0x80, "MQTT connection closed before PUBACK was received.", false);
            }

            try
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch
            {
            }

            try
            {
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// TimedOut comes from the NetworkStream read timeout. TimeoutException comes from
        /// MqttWebSocketStream.Read's poll timeout.
        /// </summary>
        private static bool IsTimeout(IOException ex)
        {
            SocketException socketException = ex.InnerException as SocketException;
            // Mono mend: a read timeout surfaces as WouldBlock (EAGAIN) under Mono on Linux.
            return (socketException != null && (socketException.SocketErrorCode == SocketError.TimedOut
                       || socketException.SocketErrorCode == SocketError.WouldBlock)) ||
                   ex.InnerException is TimeoutException;
        }

        /// <summary>
        /// Reads up to four 7-bit groups, least significant first, where the high bit means another
        /// byte follows. For example, 0xC1 0x02 gives 65 + 2*128 = 321. A fourth byte that still
        /// has the continuation bit set is rejected.
        /// </summary>
        private static int DecodeRemainingLength(Stream stream)
        {
            int multiplier = 1;
            int value = 0;
            int read = 0;
            do
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("Unexpected end of MQTT remaining length.");
                }

                value += (b & 127) * multiplier;
                multiplier *= 128;
                read++;
                if ((b & 128) == 0)
                {
                    return value;
                }
            }
            while (read < 4);

            throw new IOException("Invalid MQTT remaining length.");
        }

        /// <summary>
        /// Inverse of DecodeRemainingLength. 321 gives 0xC1 0x02, and 0 gives the single byte 0x00.
        /// </summary>
        private static byte[] EncodeRemainingLength(int length)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                int encoded = length % 128;
                length = length / 128;
                if (length > 0)
                {
                    encoded = encoded | 128;
                }
                bytes.Add((byte)encoded);
            }
            while (length > 0);

            return bytes.ToArray();
        }

        /// <summary>
        /// Same encoding as the remaining length. 268435455 is the largest value four bytes can
        /// hold.
        /// </summary>
        private static void WriteVariableByteInteger(Stream stream, int value)
        {
            if (value < 0 || value > 268435455)
            {
                throw new InvalidOperationException("MQTT variable byte integer is out of range.");
            }

            do
            {
                int encoded = value % 128;
                value = value / 128;
                if (value > 0)
                {
                    encoded = encoded | 128;
                }
                stream.WriteByte((byte)encoded);
            }
            while (value > 0);
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked. A return of 0 means the stream
        /// ended mid-packet. A length of 0 returns an empty array without reading.
        /// </summary>
        private static byte[] ReadExact(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            int offset = 0;
            while (offset < length)
            {
                int n = stream.Read(buffer, offset, length - offset);
                if (n <= 0)
                {
                    throw new IOException("Unexpected end of MQTT packet.");
                }
                offset += n;
            }

            return buffer;
        }

        private static void WriteString(Stream stream, string value)
        {
            WriteBinary(stream, Encoding.UTF8.GetBytes(value ?? ""));
        }

        /// <summary>
        /// Writes a two-byte big-endian length and then the bytes. Fields over 65535 bytes throw,
        /// since the prefix cannot express them.
        /// </summary>
        private static void WriteBinary(Stream stream, byte[] bytes)
        {
            bytes = bytes ?? new byte[0];
            if (bytes.Length > 65535)
            {
                throw new InvalidOperationException("MQTT field is too long.");
            }

            WriteUInt16(stream, (ushort)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes the value big-endian, as MQTT requires for two-byte integers.
        /// </summary>
        private static void WriteUInt16(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)(value & 0xff));
        }

        private static void WriteUInt32(Stream stream, uint value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)((value >> 16) & 0xff));
            stream.WriteByte((byte)((value >> 8) & 0xff));
            stream.WriteByte((byte)(value & 0xff));
        }

        /// <summary>
        /// Reads a two-byte length and then that many UTF-8 bytes, checking the bounds before
        /// decoding.
        /// </summary>
        private static string ReadString(byte[] payload, ref int offset)
        {
            ushort length = ReadUInt16(payload, ref offset);
            if (offset + length > payload.Length)
            {
                throw new IOException("Invalid MQTT string length.");
            }

            string value = Encoding.UTF8.GetString(payload, offset, length);
            offset += length;
            return value;
        }

        /// <summary>
        /// Reads a big-endian value and moves the offset by two. It serves packet ids and string
        /// lengths alike.
        /// </summary>
        private static ushort ReadUInt16(byte[] payload, ref int offset)
        {
            if (offset + 2 > payload.Length)
            {
                throw new IOException("Invalid MQTT packet identifier.");
            }

            ushort value = (ushort)((payload[offset] << 8) | payload[offset + 1]);
            offset += 2;
            return value;
        }

        /// <summary>
        /// Same decoding as DecodeRemainingLength, but from an in-memory payload, with end-of-data
        /// checked before each byte.
        /// </summary>
        private static int ReadVariableByteInteger(byte[] payload, ref int offset)
        {
            int multiplier = 1;
            int value = 0;
            int read = 0;
            do
            {
                if (offset >= payload.Length)
                {
                    throw new IOException("Unexpected end of MQTT variable byte integer.");
                }

                int b = payload[offset++];
                value += (b & 127) * multiplier;
                multiplier *= 128;
                read++;
                if ((b & 128) == 0)
                {
                    return value;
                }
            }
            while (read < 4);

            throw new IOException("Invalid MQTT variable byte integer.");
        }

        /// <summary>
        /// Completion is first-wins through Interlocked. If a PUBACK and a connection close race,
        /// only one set of results is stored. The fields are written before Set, so the waiter
        /// reads them after WaitOne returns.
        /// </summary>
        private sealed class PendingPublishAcknowledgement : IDisposable
        {
            private int _completed;
            public bool Success;
            public byte ReasonCode;
            public bool AcknowledgementReceived;
            public string FailureMessage = "";
            public readonly System.Threading.ManualResetEvent WaitHandle = new System.Threading.ManualResetEvent(false);

            public void Complete(bool success, byte reasonCode, string failureMessage, bool acknowledgementReceived)
            {
                if (System.Threading.Interlocked.Exchange(ref _completed, 1) != 0)
                {
                    return;
                }

                Success = success;
                ReasonCode = reasonCode;
                FailureMessage = failureMessage ?? "";
                AcknowledgementReceived = acknowledgementReceived;
                try
                {
                    // Completion can arrive after the waiting caller has disposed the handle, so
                    // that case is ignored.
                    WaitHandle.Set();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            public void Dispose()
            {
                WaitHandle.Dispose();
            }
        }

        /// <summary>
        /// Header is the full first byte, Type its high nibble, and Payload every byte after the
        /// remaining length.
        /// </summary>
        private sealed class MqttPacket
        {
            public int Header;
            public int Type;
            public byte[] Payload;
        }

        /// <summary>
        /// Adapts a ClientWebSocket to the byte stream the packet code expects. A background thread
        /// copies received binary data into a queue, and Read takes it out. Read throws an
        /// IOException wrapping TimeoutException after one idle second, which IsTimeout treats as
        /// an idle read. Writes collect in a buffer until Flush sends them as one binary message.
        /// </summary>
        private sealed class MqttWebSocketStream : System.IO.Stream
        {
            private readonly System.Net.WebSockets.ClientWebSocket _webSocket;
            private readonly System.Threading.Thread _receiveThread;
            private readonly object _readGate = new object();
            private readonly object _writeGate = new object();
            private readonly Queue<byte> _receivedBytes = new Queue<byte>();
            private readonly MemoryStream _pendingWrite = new MemoryStream();
            private Exception _receiveError;
            private bool _remoteClosed;
            private bool _disposed;

            public MqttWebSocketStream(System.Net.WebSockets.ClientWebSocket webSocket)
            {
                if (webSocket == null)
                {
                    throw new ArgumentNullException("webSocket");
                }

                _webSocket = webSocket;
                _receiveThread = new System.Threading.Thread(ReceiveLoop);
                _receiveThread.IsBackground = true;
                _receiveThread.Name = "AutoBidService.MqttWebSocket.Receive";
                _receiveThread.Start();
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            /// <summary>
            /// Returns 0, end of stream, only when nothing is queued and the remote closed or the
            /// stream was disposed. A stored receive error is thrown even if bytes remain queued.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                ValidateBufferArguments(buffer, offset, count);
                if (count == 0)
                {
                    return 0;
                }

                lock (_readGate)
                {
                    DateTime deadline = DateTime.UtcNow.Add(ReadPollInterval);
                    while (_receivedBytes.Count == 0 && _receiveError == null && !_remoteClosed && !_disposed)
                    {
                        TimeSpan remain = deadline - DateTime.UtcNow;
                        if (remain <= TimeSpan.Zero || !System.Threading.Monitor.Wait(_readGate, remain))
                        {
                            throw new IOException("MQTT WebSocket read timed out.", new TimeoutException());
                        }
                    }

                    if (_receiveError != null)
                    {
                        throw new IOException("MQTT WebSocket receive failed.", _receiveError);
                    }

                    if (_receivedBytes.Count == 0)
                    {
                        return 0;
                    }

                    int read = Math.Min(count, _receivedBytes.Count);
                    for (int i = 0; i < read; i++)
                    {
                        buffer[offset + i] = _receivedBytes.Dequeue();
                    }

                    return read;
                }
            }

            /// <summary>
            /// Only buffers the bytes; nothing reaches the socket until Flush.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                ValidateBufferArguments(buffer, offset, count);
                lock (_writeGate)
                {
                    ThrowIfDisposed();
                    _pendingWrite.Write(buffer, offset, count);
                }
            }

            /// <summary>
            /// Takes the buffered bytes under the lock and sends them outside it; an empty buffer
            /// sends nothing. SendPacket's write lock keeps two sends from overlapping.
            /// </summary>
            public override void Flush()
            {
                byte[] frame;
                lock (_writeGate)
                {
                    ThrowIfDisposed();
                    frame = _pendingWrite.ToArray();
                    _pendingWrite.SetLength(0);
                }

                if (frame.Length == 0)
                {
                    return;
                }

                _webSocket.SendAsync(
                    new ArraySegment<byte>(frame),
                    System.Net.WebSockets.WebSocketMessageType.Binary,
                    true,
                    System.Threading.CancellationToken.None).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Marks the stream disposed and wakes blocked readers. It then aborts the socket so
            /// the receive loop's pending ReceiveAsync ends. It joins that thread for up to two
            /// seconds, unless disposing runs on it. A second dispose returns early.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    lock (_readGate)
                    {
                        if (_disposed)
                        {
                            return;
                        }

                        _disposed = true;
                        System.Threading.Monitor.PulseAll(_readGate);
                    }

                    try
                    {
                        _webSocket.Abort();
                    }
                    catch
                    {
                    }

                    try
                    {
                        _webSocket.Dispose();
                    }
                    catch
                    {
                    }

                    if (!ReferenceEquals(_receiveThread, System.Threading.Thread.CurrentThread))
                    {
                        try
                        {
                            _receiveThread.Join(TimeSpan.FromSeconds(2));
                        }
                        catch
                        {
                        }
                    }

                    _pendingWrite.Dispose();
                }

                base.Dispose(disposing);
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Ignores message boundaries: each binary fragment's bytes are appended in order. A
            /// packet split across messages, or several packets in one message, both reach the
            /// byte-level parser intact. Text messages are dropped. An error after disposal is not
            /// stored, so Read reports end of stream instead.
            /// </summary>
            private void ReceiveLoop()
            {
                byte[] buffer = new byte[8192];
                try
                {
                    while (!_disposed)
                    {
                        System.Net.WebSockets.WebSocketReceiveResult result =
                            _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None).GetAwaiter().GetResult();
                        if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                        {
                            lock (_readGate)
                            {
                                _remoteClosed = true;
                                System.Threading.Monitor.PulseAll(_readGate);
                            }
                            return;
                        }

                        if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Binary && result.Count > 0)
                        {
                            lock (_readGate)
                            {
                                for (int i = 0; i < result.Count; i++)
                                {
                                    _receivedBytes.Enqueue(buffer[i]);
                                }
                                System.Threading.Monitor.PulseAll(_readGate);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    lock (_readGate)
                    {
                        if (!_disposed)
                        {
                            _receiveError = ex;
                        }
                        System.Threading.Monitor.PulseAll(_readGate);
                    }
                }
            }

            private void ThrowIfDisposed()
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("MqttWebSocketStream");
                }
            }

            /// <summary>
            /// Comparing offset with buffer.Length - count avoids the overflow that offset + count
            /// could cause.
            /// </summary>
            private static void ValidateBufferArguments(byte[] buffer, int offset, int count)
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException("buffer");
                }

                if (offset < 0 || count < 0 || offset > buffer.Length - count)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Longest time Read waits for data before reporting an idle timeout; it matches the
            /// TCP read timeout in ConnectAndReadLoop.
            /// </summary>
            private static readonly TimeSpan ReadPollInterval = TimeSpan.FromSeconds(1);
        }
    }
}
