using System.IO.Pipes;

namespace ObsaNex.Helpers.Pipes.Utils;

public static class NativeNamedPipe
{
	/// <summary>
	/// A byte-mode server pipe. On Linux it is a Unix socket, bound when it is created.
	/// </summary>
	public static NamedPipeServerStream CreateNamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances, PipeOptions options)
		=> new(pipeName, direction, maxNumberOfServerInstances, PipeTransmissionMode.Byte, options);
}
