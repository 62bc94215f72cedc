using ObsaNex.Helpers.Pipes.Managers.Events;
using ObsaNex.Helpers.Pipes.Messages;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaNex.Helpers.Pipes.Managers;

/// <summary>
/// One end of a link between two processes.
/// </summary>
public interface IPipeManager : IDisposable
{
	event EventHandler<PipeDataEventArgs>? MessageReceived;

	Task ConnectAsync(CancellationToken cancellationToken = default!);

	Task SendAsync(IPipeMessage message);

	Task SendEchoMessageAsync(HandshakeMessage message, CancellationToken cancellationToken);
}
