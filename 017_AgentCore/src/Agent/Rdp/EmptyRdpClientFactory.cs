using System;
using System.Threading.Tasks;

namespace Agent.Rdp
{
    /// <summary>
    /// For runs that need no RDP session (the VNC mode on Linux, where the user's desktop is already
    /// there): its clients open nothing and count as connected once asked to connect.
    /// </summary>
    public sealed class EmptyRdpClientFactory : IRdpClientFactory
    {
        public IRdpClient CreateClient() => new EmptyRdpClient();

        public void SetRdpClientKind(RdpClientKind kind)
        {
        }

        private sealed class EmptyRdpClient : IRdpClient
        {
            public bool IsConnected { get; private set; }

            public event EventHandler ConnectionLost;

            public Task ConnectAsync(RdpConnectionOptions options)
            {
                IsConnected = true;
                return Task.CompletedTask;
            }

            public Task DisconnectAsync()
            {
                IsConnected = false;
                return Task.CompletedTask;
            }

            public ValueTask DisposeAsync() => ValueTask.CompletedTask;
        }
    }
}
