/*
 * Base class for the data-contract messages, identified by a Guid Id that is random by default or
 * given to the constructor. Equals and GetHashCode look only at Id, so two messages of different
 * types that share an Id compare equal, and a null or non-PipeMessage argument compares unequal.
 */
using System;
using System.Runtime.Serialization;

namespace ObsaNex.Helpers.Pipes.Messages.DataContract;

[DataContract]
public class PipeMessage : IPipeMessage, IEquatable<PipeMessage>
{
	public PipeMessage()
	{
		Id = Guid.NewGuid();
	}

	public PipeMessage(Guid guid)
	{
		Id = guid;
	}

	[DataMember]
	public Guid Id { get; set; }

	public override bool Equals(object obj)
	{
		return obj is not PipeMessage pipeMessage
			   ? false
			   : NotNullEquals(pipeMessage);
	}

	public bool Equals(PipeMessage other)
	{
		return other is null
			   ? false
			   : NotNullEquals(other);
	}

	private bool NotNullEquals(PipeMessage message)
	{
		return Id == message.Id;
	}

	public override int GetHashCode() => Id.GetHashCode();
}
