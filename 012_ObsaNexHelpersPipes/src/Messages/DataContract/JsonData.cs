/*
 * Serializable message wrapping a JSON string; each instance is given a new random Guid Id.
 */
using System;
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public class JsonData : PipeMessage
{
	public JsonData(string json)
	{
		Id = Guid.NewGuid();
		Json = json;
	}

	[DataMember]
	public string Json { get; set; }
}
