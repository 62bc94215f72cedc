using System;

namespace ObsaNex.Helpers.Pipes.Messages;

public interface IPipeMessage
{
	Guid Id { get; set; }
}

public interface IDataMessage : IPipeMessage
{
	object PipeData { get; set; }
}

/// <summary>
/// A reply that names the message it answers.
/// </summary>
public interface IAnsweredMessage : IPipeMessage
{
	IPipeMessage PreviousMessage { get; set; }
}

/// <summary>
/// A message the receiving side executes; its updated copy comes back in an ICompletedMessage.
/// </summary>
public interface IExecutedMessage : IPipeMessage
{
	void Execute(ObsaNex.Helpers.Pipes.Managers.IPipeManager currentPipeManager);
}

public interface ICompletedMessage : IPipeMessage
{
	IExecutedMessage UpdatedMessage { get; set; }
}

public interface IHandshakeMessage : IPipeMessage
{
	string InstanceId { get; set; }
}
