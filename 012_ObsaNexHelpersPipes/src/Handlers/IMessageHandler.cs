using ObsaNex.Helpers.Pipes.Messages;

namespace ObsaNex.Helpers.Pipes.Handlers;

/// <summary>
/// Handle returns true when no later handler may see the message.
/// </summary>
public interface IMessageHandler
{
	bool CanHandle(IPipeMessage message);

	bool Handle(IPipeMessage message);
}
