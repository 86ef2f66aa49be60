/*
 * An IOException for a broker's negative publish acknowledgement, keeping the packet id and reason
 * code; the message shows the reason as two hex digits, so 5 becomes "0x05".
 */
using System.Globalization;

namespace AutoBidService
{
    internal sealed class MqttPublishRejectedException : System.IO.IOException
    {
        public MqttPublishRejectedException(ushort packetId, byte reasonCode)
            : base(
                "MQTT broker rejected publish. PacketId=" + packetId.ToString(CultureInfo.InvariantCulture)
                + ", ReasonCode=0x" + reasonCode.ToString("X2", CultureInfo.InvariantCulture))
        {
            PacketId = packetId;
            ReasonCode = reasonCode;
        }

        public ushort PacketId { get; private set; }
        public byte ReasonCode { get; private set; }
    }
}
