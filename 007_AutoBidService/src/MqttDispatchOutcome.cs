/*
 * Lists the three outcomes of dispatching an MQTT message: a retryable failure, accepted and
 * persisted, or terminally rejected.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using AutoBidShared;
using AutoBidService.Auth;
using AutoBidService.Api;

namespace AutoBidService
{
    internal enum MqttDispatchOutcome
    {
        RetryableFailure,
        AcceptedAndPersisted,
        TerminalRejected,
    }
}
