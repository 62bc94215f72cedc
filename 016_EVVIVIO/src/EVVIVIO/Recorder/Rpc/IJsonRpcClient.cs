namespace EVVIVIO.Recorder.Rpc;

/// <summary>
/// A JSON-RPC link that serves a target. Disposing it closes the link.
/// </summary>
public interface IJsonRpcClient : IDisposable
{
    /// <summary>
    /// Gets a task that completes when the link is closed.
    /// </summary>
    Task Completion { get; }
}
