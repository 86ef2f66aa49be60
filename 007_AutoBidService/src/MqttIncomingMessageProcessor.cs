using System;
using System.Threading;
using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Drains the durable inbox in arrival order through the task dispatcher.
    /// Accepted and terminally rejected messages leave the inbox; a retryable
    /// failure keeps the message (and those after it) for the next pass.
    /// </summary>
    internal sealed class MqttIncomingMessageProcessor
    {
        private const int IdlePollMilliseconds = 1000;
        private const int RetryDelayMilliseconds = 5000;

        private readonly MqttIncomingMessageInbox _inbox;
        private readonly MqttTaskDispatcher _dispatcher;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        public MqttIncomingMessageProcessor(MqttIncomingMessageInbox inbox, MqttTaskDispatcher dispatcher)
        {
            if (inbox == null) throw new ArgumentNullException("inbox");
            if (dispatcher == null) throw new ArgumentNullException("dispatcher");
            _inbox = inbox;
            _dispatcher = dispatcher;
        }

        public void Start()
        {
            if (_thread != null)
            {
                return;
            }

            _stop.Reset();
            _thread = new Thread(Loop);
            _thread.IsBackground = true;
            _thread.Name = "AutoBidService.MqttIncomingMessageProcessor";
            _thread.Start();
        }

        public void Stop()
        {
            _stop.Set();
            if (_thread != null && !_thread.Join(TimeSpan.FromSeconds(30)))
            {
                Logger.Warn("MQTT inbox processor thread did not stop within timeout.");
            }
            _thread = null;
        }

        private void Loop()
        {
            WaitHandle[] handles = new WaitHandle[] { _stop, _inbox.Available };
            while (!_stop.WaitOne(0))
            {
                int delay = IdlePollMilliseconds;
                try
                {
                    if (!ProcessPending())
                    {
                        delay = RetryDelayMilliseconds;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("MQTT inbox processing failed.", ex);
                    delay = RetryDelayMilliseconds;
                }

                if (delay == RetryDelayMilliseconds)
                {
                    _stop.WaitOne(delay);
                }
                else
                {
                    WaitHandle.WaitAny(handles, delay);
                }
            }
        }

        /// <returns>false when a message must be retried later.</returns>
        private bool ProcessPending()
        {
            foreach (string path in _inbox.ListPending())
            {
                if (_stop.WaitOne(0))
                {
                    return true;
                }

                MqttApplicationMessage message;
                try
                {
                    message = _inbox.Read(path);
                }
                catch (Exception ex)
                {
                    Logger.Error("MQTT_INBOX_UNREADABLE File=" + System.IO.Path.GetFileName(path), ex);
                    _inbox.MoveToBad(path);
                    continue;
                }

                MqttDispatchResult result = _dispatcher.Dispatch(message);
                if (result.Outcome == MqttDispatchOutcome.RetryableFailure)
                {
                    Logger.Warn("MQTT_INBOX_RETRY File=" + System.IO.Path.GetFileName(path) +
                        ", TaskId=" + message.DiagnosticTaskId +
                        ", Reason=" + result.ErrorCode + ", Detail=" + result.ErrorMessage);
                    return false;
                }

                _inbox.Complete(path);
                Logger.Info("MQTT_INBOX_DONE File=" + System.IO.Path.GetFileName(path) +
                    ", TaskId=" + message.DiagnosticTaskId + ", Outcome=" + result.Outcome);
            }
            return true;
        }
    }
}
