/*
 * Ping message created with Guid.Empty as Id, so new instances equal Default.
 */
using System;
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public sealed class PingMessage() : PipeMessage(Guid.Empty)
{
	public static readonly PingMessage Default = new();
}
