/*
 * Sends status events, stored as JSON files in an outbox directory, to the broker from a
 * background thread that polls roughly once a second. Each pass sorts the files by creation time
 * and publishes them in that order, waiting for each acknowledgement. It deletes acknowledged
 * files and moves unreadable or broker-rejected files to a sibling "bad" directory. Any other
 * publish failure ends the pass, so later files are not sent ahead of the failed one, which is
 * retried on the next pass. Stop sets a volatile flag that the loop, the pass and the sleep all
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidService
{
    internal sealed class MqttStatusPublisher : IDisposable
    {
        private readonly string _baseDir;
        private readonly MqttTcpClient _client;
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();
        private Thread _thread;
        private volatile bool _stopping;
        /// <summary>
        /// Throttles the deferred-publish warning to at most one every 10 seconds while the broker
        /// stays unreachable.
        /// </summary>
        private DateTime _lastDeferredLogUtc = DateTime.MinValue;

        public MqttStatusPublisher(string baseDir, MqttTcpClient client)
        {
            _baseDir = baseDir;
            _client = client;
            // Lifts the serializer's default length limit so large event files are not treated as
            // invalid.
            _serializer.MaxJsonLength = int.MaxValue;
        }

        public void Start()
        {
            // Start does nothing while a thread exists. Stop clears _thread, so Start can run
            // again afterwards.
            if (_thread != null)
            {
                return;
            }

            _stopping = false;
            _thread = new Thread(Loop);
            _thread.IsBackground = true;
            _thread.Name = "AutoBidService.MqttStatusPublisher";
            _thread.Start();
        }

        public void Stop()
        {
            _stopping = true;
            // Waits up to 7 s, which covers the 5 s acknowledgement wait in PublishEventFile. If
            // the join times out, the thread is left running as a background thread.
            if (_thread != null && !_thread.Join(TimeSpan.FromSeconds(7)))
            {
                Logger.Warn("MQTT status publisher thread did not stop within timeout.");
            }
            _thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Loop()
        {
            while (!_stopping)
            {
                try
                {
                    // Exceptions are caught here, so a failing pass, such as one with a directory
                    // enumeration error, does not end the thread.
                    PublishPendingEvents();
                }
                catch (Exception ex)
                {
                    Logger.Warn("MQTT status publish loop failed: " + ex.Message);
                }

                Sleep(1000);
            }
        }

        private void PublishPendingEvents()
        {
            string mqttStatusDir = RuntimePaths.GetDataPath(_baseDir, "mqtt_status", "outbox");
            if (!Directory.Exists(mqttStatusDir))
            {
                return;
            }

            string[] files = Directory.GetFiles(mqttStatusDir, "*.json");
            // Orders files oldest first by creation time, breaking ties by a case-insensitive path
            // comparison.
            Array.Sort(files, CompareFilesByCreationTime);

            foreach (string path in files)
            {
                if (_stopping)
                {
                    return;
                }

                // A false result means a transient publish failure. Ending the pass keeps the
                // remaining files queued behind it.
                if (!PublishEventFile(path))
                {
                    return;
                }
            }
        }

        private bool PublishEventFile(string path)
        {
            string topic;
            string payload;

            try
            {
                // JSON that is not an object yields a null dictionary. GetString then returns ""
                // and the file is moved to bad.
                var dictionary = _serializer.DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as IDictionary<string, object>;
                topic = GetString(dictionary, "topic");
                payload = GetString(dictionary, "payload");
                if (string.IsNullOrWhiteSpace(topic) || string.IsNullOrWhiteSpace(payload))
                {
                    MoveBadEvent(path);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Invalid MQTT status event file: " + path + " | " + ex.Message);
                MoveBadEvent(path);
                return true;
            }

            try
            {
                // The file is deleted only after the acknowledgement, so a failure between
                // publishing and deleting leads to the event being sent again on a later pass.
                _client.PublishAndWaitForAcknowledgement(
                    topic,
                    payload,
                    TimeSpan.FromSeconds(5));
                File.Delete(path);
                byte[] payloadBytes = Encoding.UTF8.GetBytes(payload);
                Logger.Info(
                    "MQTT_TASK_STATUS_ACKED" +
                    " Topic=" + topic +
                    ", TaskId=" + MqttTcpClient.ExtractTaskId(payloadBytes) +
                    ", PayloadHash=" + MqttTcpClient.ComputePayloadHash(payloadBytes) +
                    ", OutboxDeleted=true");
                return true;
            }
            catch (MqttPublishRejectedException rejected)
            {
                Logger.Warn(
                    "MQTT_TASK_STATUS_REJECTED Topic=" + topic +
                    ", PacketId=" + rejected.PacketId +
                    ", ReasonCode=0x" + rejected.ReasonCode.ToString("X2") +
                    ", Action=MOVE_TO_BAD_AND_CONTINUE");
                MoveBadEvent(path);
                return true;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a timeout or disconnect, keeps the file in the outbox
                // and stops this pass.
                if ((DateTime.UtcNow - _lastDeferredLogUtc).TotalSeconds >= 10)
                {
                    Logger.Warn(
                        "MQTT_TASK_STATUS_DEFERRED Topic=" + topic +
                        ", OutboxRetained=true, Error=" + CompactForLog(ex.Message));
                    _lastDeferredLogUtc = DateTime.UtcNow;
                }
                return false;
            }
        }

        private void MoveBadEvent(string path)
        {
            try
            {
                // The target is a sibling of the outbox: <data>/mqtt_status/outbox/a.json moves to
                // <data>/mqtt_status/bad/a.json, replacing any file with the same name.
                string dir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(path)), "bad");
                Directory.CreateDirectory(dir);
                string dest = Path.Combine(dir, Path.GetFileName(path));
                if (File.Exists(dest))
                {
                    File.Delete(dest);
                }
                File.Move(path, dest);
            }
            catch
            {
                // If the move fails, the file is deleted so the event is discarded rather than
                // read again on every pass.
                try { File.Delete(path); } catch { }
            }
        }

        private void Sleep(int milliseconds)
        {
            // Sleeps in 100 ms slices so Stop is noticed within about 100 ms. Elapsed time counts
            // nominal slices, so 1000 ms means ten slices.
            int elapsed = 0;
            while (!_stopping && elapsed < milliseconds)
            {
                Thread.Sleep(Math.Min(100, milliseconds - elapsed));
                elapsed += 100;
            }
        }

        private static int CompareFilesByCreationTime(string left, string right)
        {
            int created = DateTime.Compare(File.GetCreationTimeUtc(left), File.GetCreationTimeUtc(right));
            if (created != 0)
            {
                return created;
            }
            // Gives a deterministic order for files that share the same creation time.
            return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            object value;
            if (dictionary == null || !dictionary.TryGetValue(key, out value) || value == null)
            {
                return "";
            }
            // Non-string JSON values such as numbers are converted to their text form.
            return Convert.ToString(value);
        }

        private static string CompactForLog(string value)
        {
            string result = (value ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            // Truncates the text to 300 characters and appends "...".
            return result.Length <= 300 ? result : result.Substring(0, 300) + "...";
        }
    }
}
