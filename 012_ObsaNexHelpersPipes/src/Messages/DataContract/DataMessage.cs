/*
 * Serializable message wrapping an arbitrary payload object, set by the constructor and exposed as
 * PipeData.
 */
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public class DataMessage : PipeMessage, IDataMessage
{
	public DataMessage(object pipeData)
	{
		PipeData = pipeData;
	}

	[DataMember]
	public object PipeData { get; set; }
}
