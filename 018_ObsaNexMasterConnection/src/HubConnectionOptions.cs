/*
 * Mutable settings for the connection factories; the defaults keep the 50 s server timeout at
 * twice the 25 s keep-alive.
 */
using System;

namespace ObsaNex.MasterConnection
{
    public sealed class HubConnectionOptions
    {
        public bool UseWebSockets { get; set; }
        public TimeSpan ServerTimeout { get; set; } = TimeSpan.FromSeconds(50);
        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(25);
    }
}
