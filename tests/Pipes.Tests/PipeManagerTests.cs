using Microsoft.Extensions.Logging.Abstractions;
using ObsaNex.Helpers.Pipes;
using ObsaNex.Helpers.Pipes.Managers;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using ObsaNex.Helpers.Pipes.Options;
using ObsaNex.Helpers.StreamManagers;
using Xunit;

namespace Pipes.Tests;

public class PipeManagerTests
{
	private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
	private readonly string _id = Guid.NewGuid().ToString("N");

	private PipeManager Create(PipeManagerMode mode, PipeReconnectOptions reconnect = null)
	{
		var options = new PipeManagerOptions(mode)
		{
			FirstPipeName = "test1_" + _id,
			SecondPipeName = "test2_" + _id,
			PingRate = TimeSpan.FromMilliseconds(100),
			Timeout = TimeSpan.FromSeconds(2),
			KnownTypes = [typeof(DataExecutedMessage)],
			ReconnectPolicy = reconnect ?? PipeReconnectOptions.WithoutReconnect,
		};
		return new PipeManager(options, NullLogger<PipeManager>.Instance, new DataContractStreamManager(PipeManager.DefaultTypes.Concat(options.KnownTypes)));
	}

	private static Task<object> NextData(PipeManager manager)
	{
		var received = new TaskCompletionSource<object>();
		manager.MessageReceived += (_, e) => received.TrySetResult(((DataMessage)e.PipeData).PipeData);
		return received.Task.WaitAsync(Wait);
	}

	private static async Task Until(Func<bool> condition)
	{
		for (var i = 0; i < 100 && !condition(); i++)
			await Task.Delay(100);
	}

	[Fact]
	public async Task DataMessage_ArrivesAndIsAcknowledged()
	{
		using var first = Create(PipeManagerMode.First);
		using var second = Create(PipeManagerMode.Second);
		var received = NextData(second);
		await Task.WhenAll(first.ConnectAsync(), second.ConnectAsync()).WaitAsync(Wait);

		first.Send("hello");

		Assert.Equal("hello", await received);
		await Until(() => first.SentMessages.IsEmpty);
		Assert.Empty(first.SentMessages);
	}

	[Fact]
	public async Task SendAndWaitAsync_ReturnsTheExecutedMessageCompleted()
	{
		using var first = Create(PipeManagerMode.First);
		using var second = Create(PipeManagerMode.Second);
		await Task.WhenAll(first.ConnectAsync(), second.ConnectAsync()).WaitAsync(Wait);

		var sent = new DataExecutedMessage { JsonData = "{\"a\":1}" };
		var returned = await first.SendAndWaitAsync(sent).WaitAsync(Wait);

		Assert.False(sent.IsReady);
		Assert.True(returned.IsReady);
		Assert.Equal(sent.Id, returned.Id);
		Assert.Equal("{\"a\":1}", returned.JsonData);
	}

	[Fact]
	public async Task SendAndWaitAsync_EndsWhenItsTokenIsCancelled()
	{
		using var first = Create(PipeManagerMode.First);
		using var second = Create(PipeManagerMode.Second);
		await Task.WhenAll(first.ConnectAsync(), second.ConnectAsync()).WaitAsync(Wait);
		// The peer no longer answers.
		second.Handlers.Clear();

		using var cancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
		await Assert.ThrowsAnyAsync<OperationCanceledException>(() => first.SendAndWaitAsync(new DataExecutedMessage { JsonData = "{}" }, cancellation.Token).WaitAsync(Wait));
		Assert.Empty(first.ExecutingMessages);
	}

	[Fact]
	public async Task PingsKeepTheLink_AndADroppedSideReconnects()
	{
		using var first = Create(PipeManagerMode.First, PipeReconnectOptions.EverySecondForever);
		var second = Create(PipeManagerMode.Second);
		await Task.WhenAll(first.ConnectAsync(), second.ConnectAsync()).WaitAsync(Wait);

		// Idle for longer than the timeout: only pings and pongs cross.
		await Task.Delay(TimeSpan.FromSeconds(3));
		Assert.True(first.IsOnline && second.IsOnline);

		var disconnected = new TaskCompletionSource();
		first.Disconnected += (_, _) => disconnected.TrySetResult();
		second.Dispose();
		await disconnected.Task.WaitAsync(Wait);

		using var secondAgain = Create(PipeManagerMode.Second);
		var received = NextData(secondAgain);
		await secondAgain.ConnectAsync().WaitAsync(Wait);
		await Until(() => first.IsOnline);

		first.Send("again");
		Assert.Equal("again", await received);
	}
}
