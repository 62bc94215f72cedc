/*
 * Data-contract message that carries the executed message it completes, set from the constructor
 * argument into UpdatedMessage.
 */
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public sealed class CompletedMessage(IExecutedMessage updatedMessage) : PipeMessage, ICompletedMessage
{
	[DataMember]
	public IExecutedMessage UpdatedMessage { get; set; } = updatedMessage;
}
