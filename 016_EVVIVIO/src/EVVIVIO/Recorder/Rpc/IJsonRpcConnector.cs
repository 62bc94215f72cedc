namespace EVVIVIO.Recorder.Rpc;

/// <summary>
/// Links a stream to a JSON-RPC peer (length-header framing, System.Text.Json).
/// </summary>
public interface IJsonRpcConnector
{
    /// <summary>
    /// Serves the public methods of <paramref name="target"/> to the peer on <paramref name="stream"/>.
    /// </summary>
    IJsonRpcClient Attach(Stream stream, object? target = null);

    /// <summary>
    /// Gives a proxy whose calls go to the peer on <paramref name="stream"/>.
    /// </summary>
    T Attach<T>(Stream stream)
        where T : class, IDisposable;
}
