using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Agent.Rdp.FreeRdp
{
    /// <summary>
    /// Finds the Agent's own FreeRDP client program (FreeRdpClient.exe).
    /// </summary>
    public interface IFreeRdpClientLocator
    {
        string GetRdpClientExecutablePath();
    }

    /// <summary>
    /// Finds FreeRDP's Windows client (wfreerdp.exe).
    /// </summary>
    public interface IWFreeRdpLocator
    {
        string GetRdpClientExecutablePath();
    }

    /// <summary>
    /// Opens RDP sessions by starting a FreeRDP client program: FreeRdpClient for
    /// <see cref="RdpClientKind.WithSetWorkArea"/>, wfreerdp otherwise. The program is found when a
    /// client is made, so a locator that finds none (any system but Windows) fails there.
    /// </summary>
    public sealed class ProcessFreeRdpClientFactory : IRdpClientFactory
    {
        private readonly IFreeRdpClientLocator _clientLocator;
        private readonly IWFreeRdpLocator _wfreerdpLocator;
        private readonly WtsSessionWaiter _sessionWaiter;
        private RdpClientKind _kind = RdpClientKind.WithoutSetWorkArea;

        public ProcessFreeRdpClientFactory(IFreeRdpClientLocator clientLocator, IWFreeRdpLocator wfreerdpLocator, WtsSessionWaiter sessionWaiter)
        {
            _clientLocator = clientLocator ?? throw new ArgumentNullException(nameof(clientLocator));
            _wfreerdpLocator = wfreerdpLocator ?? throw new ArgumentNullException(nameof(wfreerdpLocator));
            _sessionWaiter = sessionWaiter ?? throw new ArgumentNullException(nameof(sessionWaiter));
        }

        public void SetRdpClientKind(RdpClientKind kind) => _kind = kind;

        public IRdpClient CreateClient() => new ProcessFreeRdpClient(
            _kind == RdpClientKind.WithSetWorkArea ? _clientLocator.GetRdpClientExecutablePath() : _wfreerdpLocator.GetRdpClientExecutablePath(),
            _sessionWaiter);

        /// <summary>
        /// One client process; connected from the moment Windows shows the user's session until the
        /// process ends.
        /// </summary>
        private sealed class ProcessFreeRdpClient : IRdpClient
        {
            private readonly string _executablePath;
            private readonly WtsSessionWaiter _sessionWaiter;
            private Process _process;
            private bool _sessionStarted;

            public ProcessFreeRdpClient(string executablePath, WtsSessionWaiter sessionWaiter)
            {
                _executablePath = executablePath;
                _sessionWaiter = sessionWaiter;
            }

            public bool IsConnected => _sessionStarted && _process is { HasExited: false };

            public event EventHandler ConnectionLost;

            public async Task ConnectAsync(RdpConnectionOptions options)
            {
                var info = new ProcessStartInfo(_executablePath) { UseShellExecute = false };
                info.ArgumentList.Add($"/v:{options.Host}:{options.Port}");
                info.ArgumentList.Add($"/u:{options.UserName.Name}");
                if (options.UserName.Domain.Length > 0)
                    info.ArgumentList.Add($"/d:{options.UserName.Domain}");
                info.ArgumentList.Add($"/p:{options.Password}");
                info.ArgumentList.Add($"/w:{options.DesktopWidth}");
                info.ArgumentList.Add($"/h:{options.DesktopHeight}");
                info.ArgumentList.Add("/cert:ignore");

                _process = Process.Start(info) ?? throw new InvalidOperationException("The RDP client did not start: " + _executablePath);
                _process.EnableRaisingEvents = true;
                _process.Exited += (s, e) => ConnectionLost?.Invoke(this, System.EventArgs.Empty);
                await _sessionWaiter.WaitForSessionAsync(options.UserName, _process);
                _sessionStarted = true;
            }

            public Task DisconnectAsync()
            {
                if (_process is { HasExited: false })
                {
                    _process.Kill();
                    return _process.WaitForExitAsync();
                }
                return Task.CompletedTask;
            }

            public async ValueTask DisposeAsync()
            {
                await DisconnectAsync();
                _process?.Dispose();
            }
        }
    }
}
