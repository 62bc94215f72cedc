using CodeContractor.FeatureManagement;
using ObsaNex.Helpers.Pipes;
using ObsaNex.Helpers.Pipes.Managers.Builders;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using ObsaNex.Helpers.Pipes.Services;
using System.Diagnostics;
using System.Text.Json.Nodes;
using Xunit;

namespace Pipes.Tests;

public class WebHostMessageServiceTests
{
	[Fact]
	public async Task WithTheFeatureOn_ReturnsTheWebHostReply()
	{
		// Read once, at the first use of the feature flags in this process.
		Environment.SetEnvironmentVariable(RpaFeatureManager.EnvironmentVariable, nameof(Features.WebHostConnection));
		using var host = StartWebHost();
		var service = new WebHostMessageService();

		var reply = await service.SendMessageAndWaitAsync("{\"text\":\"hello\"}").WaitAsync(TimeSpan.FromSeconds(20));

		var json = JsonNode.Parse(reply.ToString())!;
		Assert.True(json["ok"]!.GetValue<bool>());
		Assert.Equal(service.GetInstanceId(), json["instanceId"]!.GetValue<string>());
		Assert.Equal("hello", json["request"]!["text"]!.GetValue<string>());
		Assert.StartsWith("data:image/gif;base64,", service.DefaultSpinner);
	}

	[Fact]
	public async Task AfterTheWebHostRestarts_SendsAgainUnderANewId()
	{
		Environment.SetEnvironmentVariable(RpaFeatureManager.EnvironmentVariable, nameof(Features.WebHostConnection));
		var service = new WebHostMessageService();
		using (StartWebHost())
			await service.SendMessageAndWaitAsync("{\"n\":1}").WaitAsync(TimeSpan.FromSeconds(20));
		var oldId = service.GetInstanceId();

		using var host = StartWebHost();
		var reply = await service.SendMessageAndWaitAsync("{\"n\":2}").WaitAsync(TimeSpan.FromSeconds(20));

		var json = JsonNode.Parse(reply.ToString())!;
		Assert.NotEqual(oldId, service.GetInstanceId());
		Assert.Equal(service.GetInstanceId(), json["instanceId"]!.GetValue<string>());
		Assert.Equal(2, json["request"]!["n"]!.GetValue<int>());
	}

	[Fact]
	public async Task TheEchoHandshake_EndsWithoutAnError()
	{
		using var host = StartWebHost();
		var client = new PipeManagerBuilder(PipeManagerMode.First).WithEchoClient().Build();

		await client.SendEchoMessageAsync(new HandshakeMessage { InstanceId = Guid.NewGuid().ToString("N") }, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(20));
	}

	/// <summary>
	/// Starts the stand-in web host that the build copies beside the tests, and stops it on
	/// Dispose.
	/// </summary>
	private static WebHostProcess StartWebHost()
	{
		var process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "WebHost.dll"))
		{
			RedirectStandardOutput = true,
		})!;
		// The first line comes once the echo server listens.
		process.StandardOutput.ReadLine();
		return new WebHostProcess(process);
	}

	private sealed class WebHostProcess(Process process) : IDisposable
	{
		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
			process.Dispose();
		}
	}
}
