/*
 * Reply to a ping, built with Guid.Empty as Id and PingMessage.Default as PreviousMessage, and
 * shared through the static Default instance.
 */
using System;
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public sealed class PongMessage : PipeMessage, IAnsweredMessage
{
	public PongMessage() : base(Guid.Empty)
	{
		PreviousMessage = PingMessage.Default;
	}

	[DataMember]
	public IPipeMessage PreviousMessage { get; set; }

	public static PongMessage Default = new();
}
