using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Agent.Rdp.FreeRdp
{
    /// <summary>
    /// Waits until Windows (Terminal Services) lists an active session of a user, which is when an
    /// RDP client has logged the user on.
    /// </summary>
    public sealed class WtsSessionWaiter
    {
        private const int WTSActive = 0;
        private const int WTSUserName = 5;
        private const int WTSDomainName = 7;

        public TimeSpan Timeout { get; init; } = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Throws when the client process ends first or no session appears in time.
        /// </summary>
        public async Task WaitForSessionAsync(UserName user, Process client)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!HasActiveSession(user))
            {
                if (client.HasExited)
                    throw new InvalidOperationException($"The RDP client exited with code {client.ExitCode} before {user} was logged on.");
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"No session of {user} appeared within {Timeout}.");
                await Task.Delay(500);
            }
        }

        private static bool HasActiveSession(UserName user)
        {
            if (!WTSEnumerateSessionsW(IntPtr.Zero, 0, 1, out IntPtr sessions, out int count))
                throw new InvalidOperationException("Windows sessions cannot be listed: error " + Marshal.GetLastWin32Error());
            try
            {
                int size = Marshal.SizeOf<WtsSessionInfo>();
                for (int i = 0; i < count; i++)
                {
                    var session = Marshal.PtrToStructure<WtsSessionInfo>(sessions + i * size);
                    if (session.State == WTSActive
                        && string.Equals(QueryString(session.SessionId, WTSUserName), user.Name, StringComparison.OrdinalIgnoreCase)
                        && (user.Domain.Length == 0 || string.Equals(QueryString(session.SessionId, WTSDomainName), user.Domain, StringComparison.OrdinalIgnoreCase)))
                        return true;
                }
                return false;
            }
            finally
            {
                WTSFreeMemory(sessions);
            }
        }

        private static string QueryString(int sessionId, int infoClass)
        {
            if (!WTSQuerySessionInformationW(IntPtr.Zero, sessionId, infoClass, out IntPtr buffer, out _))
                return string.Empty;
            try
            {
                return Marshal.PtrToStringUni(buffer) ?? string.Empty;
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WtsSessionInfo
        {
            public int SessionId;
            public IntPtr WinStationName;
            public int State;
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateSessionsW(IntPtr server, int reserved, int version, out IntPtr sessions, out int count);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQuerySessionInformationW(IntPtr server, int sessionId, int infoClass, out IntPtr buffer, out int bytes);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);
    }
}
