using EVVIVIO.Recorder.Picker;
using EVVIVIO.Recorder.Rpc;
using EVVIVIO.Recorder.Rpc.Messages;
using Nerdbank.Streams;
using VALVINOR.XPath;
using Xunit;

namespace Recorder.Tests;

public interface IPeer : IDisposable
{
	Task<HighlightResult> HighlightAsync(PickerElementMessage element);
}

public class JsonRpcConnectorTests
{
	private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

	public sealed class Peer(string name) : IPeer
	{
		public List<string> Received { get; } = [];

		public Task<HighlightResult> HighlightAsync(PickerElementMessage element)
		{
			Received.Add(element.XPathSettings.XPath);
			return Task.FromResult(new HighlightResult { ElementCount = element.XPathSettings.Nodes.Count, ScreenshotBase64 = name });
		}

		public void Dispose()
		{
		}
	}

	private static PickerElementMessage Message(string xpath)
	{
		var settings = XPathSettings.TryParse(xpath, out _)!;
		settings.SetScreenShotBase64("c2hvdA==");
		return new PickerElementMessage { XPathSettings = settings };
	}

	[Fact]
	public async Task TwoPeers_CallEachOther_AndGetTheAnswers()
	{
		var connector = new JsonRpcConnector();
		var (aServes, bCalls) = FullDuplexStream.CreatePair();
		var (bServes, aCalls) = FullDuplexStream.CreatePair();
		Peer a = new("a"), b = new("b");
		using var servedA = connector.Attach(aServes, a);
		using var servedB = connector.Attach(bServes, b);
		var toB = connector.Attach<IPeer>(aCalls);
		using var toA = connector.Attach<IPeer>(bCalls);

		var fromB = await toB.HighlightAsync(Message("/application[@Name='x']/frame/push_button[@Name='OK']")).WaitAsync(Wait);
		var fromA = await toA.HighlightAsync(Message("/application[@Name='y']")).WaitAsync(Wait);

		Assert.Equal((3, "b"), (fromB.ElementCount, fromB.ScreenshotBase64));
		Assert.Equal((1, "a"), (fromA.ElementCount, fromA.ScreenshotBase64));
		Assert.Equal(["/application[@Name='x']/frame/push_button[@Name='OK']"], b.Received);
		Assert.Equal(["/application[@Name='y']"], a.Received);

		// Closing the caller's side ends the served side's link.
		toB.Dispose();
		await servedB.Completion.WaitAsync(Wait);
	}
}
