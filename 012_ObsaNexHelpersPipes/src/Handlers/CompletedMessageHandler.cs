using ObsaNex.Helpers.Pipes.Managers.Monitors;
using ObsaNex.Helpers.Pipes.Messages;
using System;

namespace ObsaNex.Helpers.Pipes.Handlers;

/// <summary>
/// Hands a completed message to the monitor waiting for the executed message it carries.
/// </summary>
public sealed class CompletedMessageHandler(Func<Guid, ExecutedMessageMonitor> getMonitor) : IMessageHandler
{
	public bool CanHandle(IPipeMessage message) => message is ICompletedMessage;

	public bool Handle(IPipeMessage message)
	{
		var completed = (ICompletedMessage)message;
		var monitor = getMonitor(completed.UpdatedMessage.Id);
		if (monitor is not null)
		{
			monitor.ReturnedMessage = completed;
			monitor.IsCompleted.TrySetResult(true);
		}
		return true;
	}
}
