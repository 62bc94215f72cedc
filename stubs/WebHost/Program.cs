// Stand-in for the web host: the outside program that WebHostMessageService (012) talks to, which
// is not in the repository. It is built on PipeManager itself: an echo server takes each client's
// instance id, then a Second-mode manager on the pipe pair named from that id answers every
// request with a JSON reply computed from it. It runs until it is stopped.
using Microsoft.Extensions.Logging.Abstractions;
using ObsaNex.Helpers.Pipes;
using ObsaNex.Helpers.Pipes.Managers;
using ObsaNex.Helpers.Pipes.Managers.Builders;
using ObsaNex.Helpers.Pipes.Managers.Events;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using ObsaNex.Helpers.Pipes.Options;
using ObsaNex.Helpers.Pipes.Utils;
using ObsaNex.Helpers.StreamManagers;
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var clients = new ConcurrentDictionary<string, IPipeManager>();

var echoServer = new PipeManager(
	new PipeManagerOptions(PipeManagerMode.Second) { IsEchoServer = true, EchoServerPipeName = PipeNameHelper.GetEchoServerPipeName() },
	NullLogger<PipeManager>.Instance,
	new DataContractStreamManager(PipeManager.DefaultTypes));

// The echo server reports each handshake as the plain instance id string.
echoServer.MessageReceived += (_, e) =>
{
	if (e.PipeData is string instanceId)
		_ = ServeAsync(instanceId.Trim('\0'));
};

var listening = echoServer.ConnectAsync();
Console.WriteLine($"Web host stand-in listening on pipe {PipeNameHelper.GetEchoServerPipeName()}");
await listening;

async Task ServeAsync(string instanceId)
{
	var (readPipeName, sendPipeName) = PipeNameHelper.GetPipeNames(instanceId);
	var client = new PipeManagerBuilder(PipeManagerMode.Second)
		.WithNames(readPipeName, sendPipeName)
		.WithoutTimeout()
		.WithoutPings()
		.Build();
	clients[instanceId] = client;
	client.MessageReceived += (_, e) => OnRequest(instanceId, client, e);
	await client.ConnectAsync();
	Console.WriteLine($"Client {instanceId} connected");
}

void OnRequest(string instanceId, IPipeManager client, PipeDataEventArgs e)
{
	var request = (e.PipeData as DataMessage)?.PipeData?.ToString() ?? "";

	// "change:<old>:<new>" tells that a client reconnected under a new id: the old link goes,
	// and no reply is sent.
	if (e.PipeData is WebHostMessage && request.StartsWith("change:"))
	{
		var oldId = request.Split(':')[1];
		if (clients.TryRemove(oldId, out var old))
			old.Dispose();
		Console.WriteLine($"Client {oldId} is now {instanceId}");
		return;
	}

	JsonNode? body;
	try
	{
		body = JsonNode.Parse(request);
	}
	catch (System.Text.Json.JsonException)
	{
		body = JsonValue.Create(request);
	}

	var reply = new JsonObject
	{
		["ok"] = true,
		["instanceId"] = instanceId,
		["request"] = body,
	};
	Console.WriteLine($"Client {instanceId}: {request}");
	_ = client.SendAsync(new DataMessage(reply.ToJsonString()));
}
