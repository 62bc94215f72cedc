/*
 * Exception types for a failed web host connection and for a missing embedded spinner image.
 */
using System;

namespace ObsaNex.Helpers.Pipes.Services.Exceptions;

public sealed class WebHostConnectException : Exception
{
	public WebHostConnectException(string message, Exception innerException) : base(message, innerException) { }
}

public sealed class WebHostSpinnerException : Exception
{
}
