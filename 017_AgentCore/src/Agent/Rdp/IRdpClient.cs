using System;
using System.Threading.Tasks;

namespace Agent.Rdp
{
    public enum RdpClientKind
    {
        WithSetWorkArea,
        WithoutSetWorkArea
    }

    /// <summary>
    /// Makes the RDP clients the Agent opens a run's session with.
    /// </summary>
    public interface IRdpClientFactory
    {
        IRdpClient CreateClient();

        void SetRdpClientKind(RdpClientKind kind);
    }

    /// <summary>
    /// One RDP session; ConnectionLost tells that it ended without DisconnectAsync.
    /// </summary>
    public interface IRdpClient : IAsyncDisposable
    {
        bool IsConnected { get; }

        event EventHandler ConnectionLost;

        Task ConnectAsync(RdpConnectionOptions options);

        Task DisconnectAsync();
    }

    public sealed class RdpConnectionOptions
    {
        public string Host { get; init; }
        public int Port { get; init; }
        public UserName UserName { get; init; }
        public string Password { get; init; }
        public int DesktopWidth { get; init; }
        public int DesktopHeight { get; init; }
    }

    /// <summary>
    /// A Windows account name: "DOMAIN\user" gives Domain "DOMAIN" and Name "user"; a name without
    /// a backslash has an empty domain.
    /// </summary>
    public sealed record UserName(string Domain, string Name)
    {
        public static UserName Parse(string userName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(userName);
            int separator = userName.IndexOf('\\');
            return separator < 0
                ? new UserName(string.Empty, userName)
                : new UserName(userName[..separator], userName[(separator + 1)..]);
        }

        public override string ToString() => Domain.Length == 0 ? Name : Domain + "\\" + Name;
    }
}
