using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Master.Tests;

/// <summary>
/// Starts the stand-in Master server (stubs/MasterServer) on 127.0.0.1 and stops it by its process id.
/// </summary>
public sealed class StandIn : IDisposable
{
    private readonly string[] _settings;
    private Process? _process;

    public StandIn(params string[] settings)
    {
        _settings = settings;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Start();
    }

    public int Port { get; }
    public Uri Address => new($"http://127.0.0.1:{Port}/");

    public void Start()
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "MasterServer.dll"), "--urls", Address.ToString().TrimEnd('/') }.Concat(_settings))
            info.ArgumentList.Add(arg);
        _process = Process.Start(info)!;
        string? line;
        while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("Application started"))
        {
        }
        if (line == null)
        {
            Stop();
            throw new InvalidOperationException("The stand-in Master server did not start.");
        }
        _ = _process.StandardOutput.ReadToEndAsync();
    }

    public void Stop()
    {
        if (_process is { HasExited: false })
        {
            _process.Kill();
            _process.WaitForExit();
        }
        _process?.Dispose();
        _process = null;
    }

    public void Dispose() => Stop();
}
