using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Durable transport inbox: a received PUBLISH is written here (flushed to disk)
    /// before the broker gets its PUBACK/PUBREC, and is removed only after dispatch
    /// has either queued the task or rejected it for good.
    /// </summary>
    internal sealed class MqttIncomingMessageInbox
    {
        private static long _sequence;
        private readonly string _directory;
        private readonly AutoResetEvent _available = new AutoResetEvent(false);

        public MqttIncomingMessageInbox(string baseDir)
        {
            _directory = RuntimePaths.GetDataPath(baseDir, "mqtt_inbox", "pending");
        }

        public string Directory
        {
            get { return _directory; }
        }

        public WaitHandle Available
        {
            get { return _available; }
        }

        public string Persist(MqttApplicationMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            System.IO.Directory.CreateDirectory(_directory);
            var envelope = new Dictionary<string, object>
            {
                { "topic", message.Topic ?? "" },
                { "payload", Convert.ToBase64String(message.Payload ?? new byte[0]) },
                { "qos", message.QualityOfServiceLevel },
                { "retain", message.Retain },
                { "duplicate", message.Duplicate },
                { "packet_id", (int)message.PacketIdentifier },
                { "connection_id", message.ConnectionId },
                { "received_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) }
            };
            byte[] data = Encoding.UTF8.GetBytes(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(envelope));
            string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "_" +
                Interlocked.Increment(ref _sequence).ToString("D10", CultureInfo.InvariantCulture) + "_" +
                Guid.NewGuid().ToString("N") + ".json";
            string finalPath = Path.Combine(_directory, name);
            string tempPath = finalPath + ".tmp";
            using (var stream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
            {
                stream.Write(data, 0, data.Length);
                stream.Flush(true);
            }
            File.Move(tempPath, finalPath);
            _available.Set();
            return finalPath;
        }

        /// <summary>Pending messages, oldest first.</summary>
        public string[] ListPending()
        {
            if (!System.IO.Directory.Exists(_directory))
            {
                return new string[0];
            }

            string[] files = System.IO.Directory.GetFiles(_directory, "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        public MqttApplicationMessage Read(string path)
        {
            var values = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }
                .DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as IDictionary<string, object>;
            if (values == null)
            {
                throw new InvalidDataException("MQTT inbox file is not a JSON object: " + path);
            }

            var message = new MqttApplicationMessage();
            message.Topic = Convert.ToString(Get(values, "topic") ?? "");
            message.Payload = Convert.FromBase64String(Convert.ToString(Get(values, "payload") ?? ""));
            message.QualityOfServiceLevel = Convert.ToInt32(Get(values, "qos") ?? 0, CultureInfo.InvariantCulture);
            message.Retain = Convert.ToBoolean(Get(values, "retain") ?? false, CultureInfo.InvariantCulture);
            message.Duplicate = Convert.ToBoolean(Get(values, "duplicate") ?? false, CultureInfo.InvariantCulture);
            message.PacketIdentifier = (ushort)Convert.ToInt32(Get(values, "packet_id") ?? 0, CultureInfo.InvariantCulture);
            message.ConnectionId = Convert.ToInt64(Get(values, "connection_id") ?? 0L, CultureInfo.InvariantCulture);
            message.DiagnosticTaskId = MqttTcpClient.ExtractTaskId(message.Payload);
            message.DiagnosticPayloadHash = MqttTcpClient.ComputePayloadHash(message.Payload);
            return message;
        }

        public void Complete(string path)
        {
            File.Delete(path);
        }

        /// <summary>A file that cannot be read back is set aside, never dispatched.</summary>
        public void MoveToBad(string path)
        {
            string bad = Path.Combine(Path.GetDirectoryName(_directory), "bad");
            System.IO.Directory.CreateDirectory(bad);
            string destination = Path.Combine(bad, Path.GetFileName(path));
            if (File.Exists(destination))
            {
                File.Delete(destination);
            }
            File.Move(path, destination);
        }

        private static object Get(IDictionary<string, object> values, string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }
    }
}
