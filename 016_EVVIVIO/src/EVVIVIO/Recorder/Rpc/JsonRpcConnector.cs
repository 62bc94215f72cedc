/*
 * Connects JSON-RPC over a single stream used for both reading and writing, framing each message
 * with a length header and serializing it with System.Text.Json.
 */
using System;
using System.IO;
using StreamJsonRpc;

namespace EVVIVIO.Recorder.Rpc;

/// <inheritdoc cref="IJsonRpcConnector" />
public sealed class JsonRpcConnector : IJsonRpcConnector
{
    /// <inheritdoc/>
    public IJsonRpcClient Attach(Stream stream, object? target = null)
    {
        ArgumentNullException.ThrowIfNull(stream);
        var jsonRpc = new JsonRpc(CreateMessageHandler(stream), target);
        // Starts reading incoming messages, which are dispatched to target if one was given.
        jsonRpc.StartListening();
        return new JsonRpcClientWrapper(jsonRpc);
    }

    /// <inheritdoc/>
    public T Attach<T>(Stream stream)
        where T : class, IDisposable
    {
        ArgumentNullException.ThrowIfNull(stream);
        // Returns a proxy of T whose method calls become requests sent on the stream.
        return JsonRpc.Attach<T>(CreateMessageHandler(stream));
    }

    private static IJsonRpcMessageHandler CreateMessageHandler(Stream stream)
    {
        var formatter = new SystemTextJsonFormatter();
        return new LengthHeaderMessageHandler(stream, stream, formatter);
    }
}
