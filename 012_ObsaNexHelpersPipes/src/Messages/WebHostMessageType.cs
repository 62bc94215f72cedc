namespace ObsaNex.Helpers.Pipes.Messages;

/// <summary>
/// The type tag of a WebHostMessage.
/// </summary>
public enum WebHostMessageType
{
	Default,
}
