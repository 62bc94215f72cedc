/*
 * Serializable answer to a DataMessage: the constructor takes that message and keeps it in
 * PreviousMessage, which is typed as any pipe message.
 */
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public sealed class DataReceivedMessage : PipeMessage, IAnsweredMessage
{
	public DataReceivedMessage(DataMessage previousMessage)
	{
		PreviousMessage = previousMessage;
	}

	[DataMember]
	public IPipeMessage PreviousMessage { get; set; }
}
