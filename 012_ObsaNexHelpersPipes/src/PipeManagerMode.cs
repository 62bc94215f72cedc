namespace ObsaNex.Helpers.Pipes;

/// <summary>
/// The two ends of a pipe pair. First reads the first pipe and sends pings; Second mirrors it.
/// </summary>
public enum PipeManagerMode
{
	First,
	Second,
}
