using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using Agent.Core;
using Agent.Core.RDP;
using Agent.Rdp;
using Agent.Rdp.FreeRdp;
using Master.Tests;
using Microsoft.AspNetCore.SignalR.Client;
using ObsaNex.Assemblies;
using Splat;
using Xunit;

namespace Agent.Tests;

/// <summary>
/// The Agent's Transporter against the stand-in Master (stubs/MasterServer), driven through the stand-in's
/// /api/Agents routes as a person or the Master would.
/// </summary>
public class TransporterTests
{
    private sealed class Settings : IConnectionSettings
    {
        public string ConnectionUrl { get; set; } = "";
        public string AgentUid { get; set; } = "";
        public bool AutoConnectOnStartup { get; set; }
        public bool StopRobotOnRDPException => false;
        public bool LegacySessionAuth => false;
    }

    private record AgentEvent(DateTime Time, string Kind, string? Level, string? Message);

    static TransporterTests()
    {
        // The robot loads the activity catalogue through this service, which the Agent program registers.
        Locator.CurrentMutable.RegisterConstant<IAssemblyLoadContextService>(new AssemblyLoadContextService());
    }

    private readonly string _uid = Guid.NewGuid().ToString();
    private readonly ConcurrentQueue<HubConnectionState> _statuses = new();

    private Transporter NewTransporter(IRdpClientFactory rdpClientFactory)
    {
        var transporter = new Transporter(rdpClientFactory, new Settings());
        transporter.PropertyChanged += (s, e) => _statuses.Enqueue(transporter.ConnectionStatus);
        return transporter;
    }

    private static async Task Until(Func<Task<bool>> condition, string what, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!await condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for: " + what);
            await Task.Delay(100);
        }
    }

    private static Task Until(Func<bool> condition, string what, int seconds = 30) => Until(() => Task.FromResult(condition()), what, seconds);

    /// <summary>An HTTP client signed in to the stand-in as its user admin/admin.</summary>
    private static async Task<HttpClient> MasterClient(StandIn server)
    {
        var http = new HttpClient { BaseAddress = server.Address };
        var reply = await http.PostAsync("api/Token", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "admin", ["password"] = "admin" }));
        var token = (await reply.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["access_token"];
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return http;
    }

    private async Task<AgentEvent[]> Events(HttpClient master) => (await master.GetFromJsonAsync<AgentEvent[]>($"api/Agents/{_uid}/Events"))!;

    /// <summary>Waits until the stand-in has seen the Agent join its hub (it may see it just after the Agent does).</summary>
    private Task Joined(HttpClient master) => Until(async () => (await Events(master)).Any(e => e.Kind == "Connected"), "the stand-in seeing the Agent join");

    private static byte[] Zip(params (string Name, byte[] Content)[] entries)
    {
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            foreach (var (name, content) in entries)
            {
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(content);
            }
        }
        return stream.ToArray();
    }

    private static byte[] ScriptZip() => Zip(
        ("main.evvivio", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "samples", "main.evvivio"))),
        ("double.evvivio", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "samples", "double.evvivio"))));

    [Fact]
    public async Task Connect_GivesConnected_AndReconnectsWhenTheMasterIsBack()
    {
        using var server = new StandIn("--Version", "3.2.1");
        using var master = await MasterClient(server);
        var transporter = NewTransporter(new EmptyRdpClientFactory());

        await transporter.ConnectMasterAsync(server.Address.ToString(), _uid, false);

        Assert.Equal([HubConnectionState.Connecting, HubConnectionState.Connected], _statuses);
        Assert.Equal(new Version(3, 2, 1), VALVINOR.Plugin.TestRunner.MasterConnection.GlobalConnection.MasterVersion);
        await Joined(master);

        server.Stop();
        await Until(() => transporter.ConnectionStatus == HubConnectionState.Reconnecting, "Reconnecting");
        server.Start();
        await Until(() => transporter.ConnectionStatus == HubConnectionState.Connected, "Connected again");
        transporter.DisconnectMasterAsync();
        await Until(() => transporter.ConnectionStatus == HubConnectionState.Disconnected, "Disconnected");
    }

    [Fact]
    public async Task StartRequest_WithAScriptZip_IsRefusedForNoVacantLicense_AfterTheRdpWarning()
    {
        using var server = new StandIn();
        using var master = await MasterClient(server);
        // The Agent's FreeRDP clients are Windows programs: on Linux the locator finds none.
        var transporter = NewTransporter(new ProcessFreeRdpClientFactory(new AgentFreeRdpClientLocator(), new AgentWFreeRdpLocator(), new WtsSessionWaiter()));
        await transporter.ConnectMasterAsync(server.Address.ToString(), _uid, false);
        await Joined(master);

        var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(ScriptZip()), "file", "robot.zip" },
            { new StringContent("main.evvivio"), "entryPoint" },
            { new StringContent("""{"n":5}"""), "parameters" },
            { new StringContent("""{"AgentLogin":"robot","AgentPassword":"pw","IsDetailedLog":true}"""), "inputParams" },
        };
        (await master.PostAsync($"api/Agents/{_uid}/StartRobot", form)).EnsureSuccessStatusCode();

        await Until(async () => (await Events(master)).Any(e => e.Kind == "NoVacantLicense"), "NoVacantLicense");
        var events = await Events(master);
        Assert.Contains(events, e => e.Kind == "Log" && e.Level == "Warn" && e.Message!.StartsWith("Failed to create an RDP session!"));
        Assert.Contains(events, e => e.Kind == "GetLicense");
        Assert.Contains(events, e => e.Kind == "Log" && e.Level == "Error" && e.Message == "No competitive license.");
        Assert.DoesNotContain(events, e => e.Kind is "RobotFinished" or "RobotException" || e.Message == "Robot started at agent process");
        // The refused run leaves the robot slot free.
        Assert.True(transporter.TryMakeRobot());
        transporter.DisconnectMasterAsync();
    }

    [Fact]
    public void DataProvider_UnpacksTheArchive_AndRefusesPathsOutsideIt()
    {
        DataProvider.PrepareData(ScriptZip(), "main.evvivio", out string entryFile);
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "samples", "main.evvivio")), File.ReadAllBytes(entryFile));

        Assert.Throws<IOException>(() => DataProvider.PrepareData(Zip(("../x", [1])), "x", out _));
        Assert.Throws<ArgumentException>(() => DataProvider.PrepareData(ScriptZip(), "../main.evvivio", out _));
    }

    [Fact]
    public async Task StopAndDisconnectRequests_FreeTheRobotAndCloseTheLink()
    {
        using var server = new StandIn();
        using var master = await MasterClient(server);
        var transporter = NewTransporter(new EmptyRdpClientFactory());
        var disconnected = false;
        transporter.Disconnected += (s, e) => disconnected = true;
        await transporter.ConnectMasterAsync(server.Address.ToString(), _uid, false);
        await Joined(master);
        Assert.True(transporter.TryMakeRobot());
        Assert.False(transporter.TryMakeRobot());

        (await master.PostAsync($"api/Agents/{_uid}/StopRobot", null)).EnsureSuccessStatusCode();
        await Until(() => transporter.TryMakeRobot(), "the robot slot freed by the stop request");

        (await master.PostAsync($"api/Agents/{_uid}/Disconnect", null)).EnsureSuccessStatusCode();
        await Until(() => disconnected && transporter.ConnectionStatus == HubConnectionState.Disconnected, "Disconnected");
        await Until(async () => (await Events(master)).Any(e => e.Kind == "Disconnected"), "the stand-in seeing the Agent leave");
        Assert.Equal(HttpStatusCode.NotFound, (await master.PostAsync($"api/Agents/{_uid}/StopRobot", null)).StatusCode);
    }

    [Fact]
    public async Task BadUrl_GivesTheErrorStatus()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var transporter = NewTransporter(new EmptyRdpClientFactory());

        await Assert.ThrowsAnyAsync<Exception>(() => transporter.ConnectMasterAsync($"http://127.0.0.1:{port}/", _uid, false));

        Assert.Equal([HubConnectionState.Connecting, HubConnectionState.Disconnected], _statuses);
    }
}
