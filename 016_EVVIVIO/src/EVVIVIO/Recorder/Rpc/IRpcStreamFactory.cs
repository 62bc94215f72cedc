namespace EVVIVIO.Recorder.Rpc;

/// <summary>
/// Gives the duplex stream that carries the JSON-RPC link to the peer.
/// </summary>
public interface IRpcStreamFactory
{
    Stream GetRpcStream();
}
