/*
 * DataMessage for the web host that adds a serializable WebHostMessageType tag.
 */
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public class WebHostMessage(object pipeData) : DataMessage(pipeData)
{
	[DataMember]
	public WebHostMessageType MessageType { set; get; }
}
