using Microsoft.AspNetCore.SignalR.Client;
using System;

namespace Agent.Core.EventArgs
{
    /// <summary>
    /// Carries the SignalR hub connection state to status listeners.
    /// </summary>
    class ConnectionStatusEventArgs : System.EventArgs
    {
        internal HubConnectionState Status { get; set; }
    }
}
