using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// Presence of this device on the broker: published on OnlineTopic after every
    /// connect, and left with the broker as the will (LwtTopic) for an unclean loss.
    /// One payload names the device on both topics; the topic tells online from offline.
    /// </summary>
    internal sealed class MqttClientPresence
    {
        private MqttClientPresence(string onlineTopic, string lwtTopic, string payload)
        {
            OnlineTopic = onlineTopic;
            LwtTopic = lwtTopic;
            Payload = payload;
        }

        public string OnlineTopic { get; private set; }
        public string LwtTopic { get; private set; }
        public string Payload { get; private set; }

        public static MqttClientPresence Create(string companyCode, string deviceId)
        {
            string company = AutoBidShared.Constants.AutoBidConstants.MqttTopics.CleanTopicSegment(companyCode);
            string device = AutoBidShared.Constants.AutoBidConstants.MqttTopics.CleanTopicSegment(deviceId);
            if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(device))
            {
                return null;
            }

            string prefix = AutoBidShared.Constants.AutoBidConstants.MqttTopics.Root + company + "/client/" + device + "/";
            string payload = new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "company_code", (companyCode ?? "").Trim() },
                { "device_id", (deviceId ?? "").Trim() },
                { "client", "AutoBidService" }
            });
            return new MqttClientPresence(prefix + "online", prefix + "offline", payload);
        }
    }
}
