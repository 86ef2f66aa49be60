/*
 * Declares the authentication states, plus the clock and random-hex interfaces that
 * AuthenticationApiClient uses for signed-request timestamps and nonces.
 */
using System;

namespace AutoBidService.Auth
{
    internal enum AuthenticationState
    {
        AuthRequired,
        Authenticating,
        Binding,
        LoadingMqttConfig,
        Active,
        Recovering,
        Faulted,
        Unavailable,
    }

    internal interface IAuthenticationClock
    {
        DateTime UtcNow { get; }
        long UnixMilliseconds { get; }
    }

    internal interface IAuthenticationRandom
    {
        string Hex(int byteCount);
    }
}
