/*
 * Exposes only a JsonRpc connection's completion task and disposal, through the IJsonRpcClient
 * interface.
 */
using StreamJsonRpc;

namespace EVVIVIO.Recorder.Rpc;

internal sealed class JsonRpcClientWrapper : IJsonRpcClient
{
    private readonly JsonRpc _jsonRpc;

    public JsonRpcClientWrapper(JsonRpc jsonRpc) => _jsonRpc = jsonRpc;

    public Task Completion => _jsonRpc.Completion;

    public void Dispose() => _jsonRpc.Dispose();
}
