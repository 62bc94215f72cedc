// The recorder library's example: this program starts itself as the recorder child process, hands it
// the recorder options on the command line, and talks to it over the child's stdin and stdout with
// JsonRpcConnector. The link carries two channels (Nerdbank.Streams' MultiplexingStream), so each
// side both serves the other and calls it: the child reports a picked element (PickerElementMessage)
// and the host asks the child to highlight it (HighlightResult). The child writes to stderr only.
using System.Diagnostics;
using EVVIVIO.Recorder;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Picker;
using EVVIVIO.Recorder.Rpc;
using EVVIVIO.Recorder.Rpc.Messages;
using Nerdbank.Streams;
using VALVINOR.Recorder;
using VALVINOR.XPath;

namespace RecorderRpc;

/// <summary>The calls the host makes to the recorder child.</summary>
public interface IRecorderService : IDisposable
{
    Task<HighlightResult> HighlightAsync(PickerElementMessage element);
}

/// <summary>The calls the recorder child makes to the host.</summary>
public interface IRecorderHost : IDisposable
{
    Task ElementPickedAsync(PickerElementMessage element);
}

/// <summary>
/// The example's picker for the Web mode. It has no page to search, so it highlights the element
/// it is sent as one element and sends back the element's screenshot.
/// </summary>
public sealed class ExamplePicker : IElementPicker
{
    public Task<HighlightResult> HighlightAsync(PickerElementMessage element)
    {
        Console.Error.WriteLine($"recorder received PickerElementMessage: {element.XPathSettings.XPath}");
        return Task.FromResult(new HighlightResult { ElementCount = 1, ScreenshotBase64 = element.XPathSettings.ScreenShotBase64 });
    }
}

public sealed class Host : IRecorderHost
{
    public TaskCompletionSource<PickerElementMessage> Picked { get; } = new();

    public Task ElementPickedAsync(PickerElementMessage element)
    {
        Picked.TrySetResult(element);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}

public static class Program
{
    private static readonly JsonRpcConnector Connector = new();
    private static readonly RecorderApplicationOptionsJsonSerializer Serializer = new();

    public static Task<int> Main(string[] args) =>
        args is ["--recorder", var options] ? RunRecorderAsync(options) : RunHostAsync();

    private static async Task<int> RunHostAsync()
    {
        var options = new RecorderApplicationOptions
        {
            StartupAppMode = AppRunMode.Picker,
            StartupRecorderPickerMode = RecorderOrPickerMode.Web,
            ScriptVariableNames = ["name", "total"]
        };
        var start = new ProcessStartInfo(Environment.ProcessPath!) { RedirectStandardInput = true, RedirectStandardOutput = true };
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
        start.ArgumentList.Add("--recorder");
        start.ArgumentList.Add(Serializer.Serialize(options));
        using var child = Process.Start(start)!;

        var host = new Host();
        using (var link = await MultiplexingStream.CreateAsync(FullDuplexStream.Splice(child.StandardOutput.BaseStream, child.StandardInput.BaseStream)))
        {
            using var recorder = Connector.Attach<IRecorderService>((await link.OfferChannelAsync("recorder")).AsStream());
            using var served = Connector.Attach((await link.OfferChannelAsync("host")).AsStream(), host);

            var picked = await host.Picked.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Console.WriteLine($"host received PickerElementMessage: {picked.XPathSettings.XPath}");
            var result = await recorder.HighlightAsync(picked);
            Console.WriteLine($"host received HighlightResult: ElementCount={result.ElementCount}, ScreenshotBase64={result.ScreenshotBase64}");
        }

        await child.WaitForExitAsync();
        Console.WriteLine($"recorder exited with {child.ExitCode}");
        return child.ExitCode;
    }

    private static async Task<int> RunRecorderAsync(string serializedOptions)
    {
        var options = Serializer.Deserialize(serializedOptions);
        Console.Error.WriteLine($"recorder received options: {options.StartupAppMode}, {options.StartupRecorderPickerMode}, variables {string.Join(", ", options.ScriptVariableNames)}");
        var pickers = new ElementPickerFactory([new ElementPickerRegistration(RecorderOrPickerMode.Web, new AbstractFactory<IElementPicker>(() => new ExamplePicker()))]);
        var picker = pickers.Create(options.StartupRecorderPickerMode);

        using var link = await MultiplexingStream.CreateAsync(new ConsoleRpcStreamFactory().GetRpcStream());
        using var served = Connector.Attach((await link.AcceptChannelAsync("recorder")).AsStream(), picker);
        using var host = Connector.Attach<IRecorderHost>((await link.AcceptChannelAsync("host")).AsStream());

        var element = XPathSettings.TryParse("/application[@Name='demo']/frame/push_button[@Name='OK']", out _)!;
        element.SetScreenShotBase64("iVBORw0KGgo=");
        await host.ElementPickedAsync(new PickerElementMessage { XPathSettings = element });

        // Serves the host until it closes the link.
        await served.Completion;
        return 0;
    }
}
