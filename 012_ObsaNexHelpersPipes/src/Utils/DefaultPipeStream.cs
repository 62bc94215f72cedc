using System;
using System.IO.Pipes;

namespace ObsaNex.Helpers.Pipes.Utils;

/// <summary>
/// Unconnected placeholder streams for the echo modes, which open their own pipes when they talk.
/// </summary>
public static class DefaultPipeStream
{
	// One name per process: every placeholder server shares the same bound pipe.
	private static readonly string PipeName = $"EvvivioDefaultPipe_{Environment.ProcessId}";

	public static NamedPipeClientStream ClientStream()
		=> new(".", PipeName, PipeDirection.In, PipeOptions.Asynchronous);

	public static NamedPipeServerStream ServerStream()
		=> NativeNamedPipe.CreateNamedPipeServerStream(PipeName, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances, PipeOptions.Asynchronous);
}
