using System;

namespace ObsaNex.Helpers.Pipes.Exceptions;

/// <summary>
/// A message could not be written to the pipe. The cause is the inner exception.
/// </summary>
public sealed class PipeSendException : Exception
{
	public PipeSendException(string message, Exception innerException) : base(message, innerException) { }
}
