using System.IO;
using Nerdbank.Streams;

namespace EVVIVIO.Recorder.Rpc;

/// <inheritdoc cref="IRpcStreamFactory" />
public sealed class ConsoleRpcStreamFactory : IRpcStreamFactory
{
    /// <inheritdoc/>
    public Stream GetRpcStream() => FullDuplexStream.Splice(Console.OpenStandardInput(), Console.OpenStandardOutput());
}
