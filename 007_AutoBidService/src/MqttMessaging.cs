/*
 * Result types and a message container for MQTT receiving and dispatch. A dispatch result is one
 * of three outcomes (accepted, terminal reject, retryable), and a receive result is either
 * accepted into the inbox or retryable. Both are created only through their static factories,
 * which turn null error fields into empty strings. The event args start with a retryable
 * "INBOX_NOT_PERSISTED" result, which stays unless a handler assigns another ReceiveResult.
 */
using System;
using System.Text;

namespace AutoBidService
{
    internal sealed class MqttDispatchResult
    {
        /// <summary>
        /// Null error values become "" so callers can read ErrorCode and ErrorMessage without null
        /// checks.
        /// </summary>
        private MqttDispatchResult(MqttDispatchOutcome outcome, string errorCode, string errorMessage)
        {
            Outcome = outcome;
            ErrorCode = errorCode ?? "";
            ErrorMessage = errorMessage ?? "";
        }

        public MqttDispatchOutcome Outcome { get; private set; }
        public string ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public static MqttDispatchResult Accepted()
        {
            // An accepted result carries empty error fields.
            return new MqttDispatchResult(MqttDispatchOutcome.AcceptedAndPersisted, "", "");
        }

        public static MqttDispatchResult TerminalReject(string errorCode, string errorMessage)
        {
            return new MqttDispatchResult(MqttDispatchOutcome.TerminalRejected, errorCode, errorMessage);
        }

        public static MqttDispatchResult Retryable(string errorCode, string errorMessage)
        {
            return new MqttDispatchResult(MqttDispatchOutcome.RetryableFailure, errorCode, errorMessage);
        }
    }

    internal sealed class MqttReceiveResult
    {
        /// <summary>
        /// As with the dispatch result, null error values become "".
        /// </summary>
        private MqttReceiveResult(bool acceptedToInbox, string errorCode, string errorMessage)
        {
            AcceptedToInbox = acceptedToInbox;
            ErrorCode = errorCode ?? "";
            ErrorMessage = errorMessage ?? "";
        }

        public bool AcceptedToInbox { get; private set; }
        public string ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public static MqttReceiveResult Accepted()
        {
            return new MqttReceiveResult(true, "", "");
        }

        public static MqttReceiveResult Retryable(string errorCode, string errorMessage)
        {
            return new MqttReceiveResult(false, errorCode, errorMessage);
        }
    }

    internal sealed class MqttApplicationMessage
    {
        public string Topic;
        public byte[] Payload;
        /// <summary>
        /// Stored as a plain int; nothing in this class restricts its range.
        /// </summary>
        public int QualityOfServiceLevel;
        public bool Retain;
        public bool Duplicate;
        public ushort PacketIdentifier;
        public long ConnectionId;
        public string DiagnosticTaskId;
        public string DiagnosticPayloadHash;

        /// <summary>
        /// A null Payload decodes to an empty string; bytes are decoded as UTF-8.
        /// </summary>
        public string PayloadText
        {
            get
            {
                byte[] value = Payload ?? new byte[0];
                return Encoding.UTF8.GetString(value, 0, value.Length);
            }
        }
    }

    internal sealed class MqttApplicationMessageEventArgs : EventArgs
    {
        public MqttApplicationMessageEventArgs(MqttApplicationMessage message)
        {
            Message = message;
            // Defaults to not persisted, so a message is reported as accepted only when a handler
            // replaces this result.
            ReceiveResult = MqttReceiveResult.Retryable("INBOX_NOT_PERSISTED", "The MQTT message was not persisted to the transport inbox.");
        }

        public MqttApplicationMessage Message { get; private set; }
        public MqttReceiveResult ReceiveResult { get; set; }
    }
}
