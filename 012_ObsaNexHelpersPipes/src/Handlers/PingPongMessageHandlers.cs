using ObsaNex.Helpers.Pipes.Messages;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using System;

namespace ObsaNex.Helpers.Pipes.Handlers;

/// <summary>
/// Second's side: answers each ping through the given action.
/// </summary>
public sealed class PingMessageHandler(Action<PingMessage> answer) : CustomMessageHandler<PingMessage>(answer, true)
{
}

/// <summary>
/// First's side: a pong only keeps the link alive, which reading it already did.
/// </summary>
public sealed class PongMessageHandler() : CustomMessageHandler<PongMessage>(_ => { }, true)
{
}
