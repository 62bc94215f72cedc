using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Splat;
using VALVINOR.Diagnostic;
using VALVINOR.Engine.Fingerprint;
using VALVINOR.Extended;
using VALVINOR.Extensions;
using Xunit;

namespace Engine.Tests;

public class ServicesTests
{
    [Fact]
    public void FingerprintHashIsStableAndNotEmpty()
    {
        var resolver = new ModernDependencyResolver();
        resolver.RegisterFingerprint();

        string Hash(ISystemFingerprint fingerprint)
        {
            fingerprint.GetInfo();
            return fingerprint.GetHashString();
        }

        var first = Hash(resolver.GetRequiredService<ISystemFingerprint>());
        var second = Hash(new FingerprintLinux());

        Assert.Matches("^[0-9A-F]{32}$", first);
        Assert.Equal(first, second);
    }

    [Fact]
    public void GetRequiredServiceThrowsForMissingAndReturnsRegistered()
    {
        var resolver = new ModernDependencyResolver();
        Assert.Throws<InvalidOperationException>(() => resolver.GetRequiredService<System.IO.Abstractions.IFileSystem>());

        resolver.RegisterFileSystem();
        Assert.NotNull(resolver.GetRequiredService<System.IO.Abstractions.IFileSystem>());
    }

    [Fact]
    public void CollectDiagnosticsZipsTheRecentLogFiles()
    {
        Directory.CreateDirectory(DiagnosticsCollector.LogsDirectory);
        var logName = $"test_{Guid.NewGuid():N}.log";
        var logPath = Path.Combine(DiagnosticsCollector.LogsDirectory, logName);
        File.WriteAllText(logPath, "a log line");
        var zipPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "diag.zip");
        try
        {
            DiagnosticsCollectionManager.CollectDiagnostics(zipPath);

            using var zip = ZipFile.OpenRead(zipPath);
            var log = zip.GetEntry(Path.Combine("logs", logName));
            Assert.NotNull(log);
            using (var reader = new StreamReader(log.Open()))
            {
                Assert.Equal("a log line", reader.ReadToEnd());
            }
            Assert.NotNull(zip.GetEntry(Path.Combine("system", "system.txt")));
        }
        finally
        {
            File.Delete(logPath);
        }
    }

    [Fact]
    public async Task TokenHandlerSendsBearerToken()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var received = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var header = context.Request.Headers["Authorization"];
            context.Response.Close();
            return header;
        });

        using var client = new HttpClient(new HttpClientTokenHandler(() => Task.FromResult("secret-token")));
        using var response = await client.GetAsync($"http://127.0.0.1:{port}/");

        Assert.Equal("Bearer secret-token", await received);
    }
}
