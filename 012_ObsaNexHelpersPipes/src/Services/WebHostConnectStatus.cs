namespace ObsaNex.Helpers.Pipes.Services;

/// <summary>
/// Disconnected is the starting state; Error makes the next connect use a new instance id.
/// </summary>
public enum WebHostConnectStatus
{
	Disconnected,
	Connecting,
	Connected,
	Error,
}
