/*
 * Serializable message holding required JSON text and a ready flag; Execute ignores the pipe
 * manager it is given and only sets IsReady to true.
 */
using ObsaNex.Helpers.Pipes.Messages;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using ObsaNex.Helpers.Pipes.Managers;
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public class DataExecutedMessage : PipeMessage, IExecutedMessage
{
	[DataMember]
	public bool IsReady { get; set; }

	[DataMember]
	public required string JsonData { get; set; }

	public void Execute(IPipeManager currentPipeManager)
	{
		IsReady = true;
	}
}
