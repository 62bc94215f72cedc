// Stand-in for the Master server's agent hub: the calls AgentConnection (017) makes, and what it keeps of
// each Agent (connects, logs, licence requests, robot results) for the /api/Agents routes in Program.cs.
// There is no licence pool here: GetLicense always refuses (an empty answer), as the runner hub's does.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace MasterServer;

public sealed class AgentHub(Agents agents, ILogger<AgentHub> logger) : Hub
{
    private string Uid => Context.UserIdentifier!;

    public override Task OnConnectedAsync()
    {
        agents.Connected(Uid);
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        agents.Disconnected(Uid);
        return base.OnDisconnectedAsync(exception);
    }

    public void SendLog(DateTime dateTime, string level, string message) => agents.Add(Uid, "Log", level, message, dateTime);

    public string GetLicense()
    {
        logger.LogInformation("GetLicense from agent {User}: refused, no licence to lend", Uid);
        agents.Add(Uid, "GetLicense", message: "refused");
        return string.Empty;
    }

    public void NoVacantLicense() => agents.Add(Uid, nameof(NoVacantLicense));

    public void RobotException() => agents.Add(Uid, nameof(RobotException));

    public void RobotStopped() => agents.Add(Uid, nameof(RobotStopped));

    public void RobotFinished(string resultJson) => agents.Add(Uid, nameof(RobotFinished), message: resultJson);
}

/// <summary>The connected Agents (by UID) and, per Agent, what happened in order.</summary>
public sealed class Agents
{
    private readonly ConcurrentDictionary<string, int> _connections = new();
    private readonly ConcurrentDictionary<string, ConcurrentQueue<AgentEvent>> _events = new();

    public bool IsConnected(string uid) => _connections.TryGetValue(uid, out int count) && count > 0;

    public void Connected(string uid)
    {
        _connections.AddOrUpdate(uid, 1, (_, count) => count + 1);
        Add(uid, nameof(Connected));
    }

    public void Disconnected(string uid)
    {
        _connections.AddOrUpdate(uid, 0, (_, count) => Math.Max(0, count - 1));
        Add(uid, nameof(Disconnected));
    }

    public void Add(string uid, string kind, string? level = null, string? message = null, DateTime? time = null) =>
        _events.GetOrAdd(uid, _ => new ConcurrentQueue<AgentEvent>()).Enqueue(new AgentEvent(time ?? DateTime.Now, kind, level, message));

    public AgentEvent[] Events(string uid) => _events.TryGetValue(uid, out var events) ? events.ToArray() : [];
}

public record AgentEvent(DateTime Time, string Kind, string? Level, string? Message);

/// <summary>What the hub sends with StartRobot (StartRobotEventArgs on the Agent's side).</summary>
public record StartRobotRequest(byte[] FileBytes, string? PathScriptFile, string EntryPoint, string Parameters, JsonElement InputParams);
