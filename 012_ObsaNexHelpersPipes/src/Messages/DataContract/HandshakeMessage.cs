/*
 * Serializable handshake message whose only added member is a required InstanceId string.
 */
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public class HandshakeMessage : PipeMessage, IHandshakeMessage
{
	[DataMember]
	public required string InstanceId { get; set; }
}
