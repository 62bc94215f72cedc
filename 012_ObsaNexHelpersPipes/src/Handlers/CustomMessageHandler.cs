using ObsaNex.Helpers.Pipes.Messages;
using System;

namespace ObsaNex.Helpers.Pipes.Handlers;

/// <summary>
/// Runs an action on every message of type T. With isFinal the message goes no further.
/// </summary>
public class CustomMessageHandler<T>(Action<T> action, bool isFinal = false) : IMessageHandler
{
	public bool CanHandle(IPipeMessage message) => message is T;

	public bool Handle(IPipeMessage message)
	{
		action((T)message);
		return isFinal;
	}
}
