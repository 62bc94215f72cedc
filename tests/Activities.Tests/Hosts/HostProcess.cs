using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Activities.Tests.Hosts;

/// <summary>A test server process on 127.0.0.1, started by a test and stopped by its process id.</summary>
internal sealed class HostProcess : IDisposable
{
    private readonly Process _process;
    private readonly List<string> _output = new();

    public HostProcess(string fileName, params string[] args)
    {
        var info = new ProcessStartInfo(fileName)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        foreach (var a in args) info.ArgumentList.Add(a);
        _process = Process.Start(info) ?? throw new InvalidOperationException("Could not start " + fileName);
        _process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_output) _output.Add(e.Data); };
        _process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_output) _output.Add(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    /// <summary>Waits for a line of output that starts with prefix and returns the rest of it.</summary>
    public string WaitForLine(string prefix)
    {
        for (var sw = Stopwatch.StartNew(); sw.Elapsed < TimeSpan.FromSeconds(20); Thread.Sleep(50))
        {
            lock (_output)
            {
                var line = _output.FirstOrDefault(l => l.StartsWith(prefix));
                if (line != null) return line.Substring(prefix.Length).Trim();
            }
            if (_process.HasExited) break;
        }
        throw new InvalidOperationException("Test host gave no '" + prefix + "' line:\n" + Output);
    }

    public static void WaitForPort(int port)
    {
        for (var sw = Stopwatch.StartNew(); sw.Elapsed < TimeSpan.FromSeconds(20); Thread.Sleep(100))
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException) { }
        }
        throw new InvalidOperationException("Nothing listens on 127.0.0.1:" + port);
    }

    private static readonly HashSet<int> GivenPorts = new();

    // A port is given once per test run: the hosts bind theirs later, so the system could offer a port again.
    public static int FreePort()
    {
        while (true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            lock (GivenPorts)
                if (GivenPorts.Add(port))
                    return port;
        }
    }

    public string Output { get { lock (_output) return string.Join("\n", _output); } }

    public void Dispose()
    {
        // SIGTERM first, so a server such as Dovecot stops its own child processes.
        if (!_process.HasExited && (kill(_process.Id, 15) != 0 || !_process.WaitForExit(10000)))
            _process.Kill();
        _process.Dispose();
    }

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int kill(int pid, int signal);

    /// <summary>Debian's Python, which sees the python3-* packages (a pyenv python3 on PATH may not).</summary>
    public static string Python => Environment.GetEnvironmentVariable("TEST_PYTHON3") ?? "/usr/bin/python3";

    public static string HostFile(string name) => Path.Combine(AppContext.BaseDirectory, "Hosts", name);
}
