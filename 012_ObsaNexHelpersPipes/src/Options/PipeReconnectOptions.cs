/*
 * Immutable reconnect policy: whether reconnecting is enabled, how many tries are allowed, and the
 * delay between tries.
 */
using System;

namespace ObsaNex.Helpers.Pipes.Options;

public sealed class PipeReconnectOptions
{
	public static PipeReconnectOptions WithoutReconnect { get; } = new(false, 0, TimeSpan.MaxValue);

	public static PipeReconnectOptions EverySecondForever { get; } = new(true, InfinityNumberOfTries, TimeSpan.FromSeconds(1));

	/// <summary>
	/// A try count of zero is the value EverySecondForever uses for tries without limit.
	/// </summary>
	public const byte InfinityNumberOfTries = 0;

	public PipeReconnectOptions(bool enabled, byte numberOfTries, TimeSpan retryEvery)
	{
		Enabled = enabled;
		NumberOfTries = numberOfTries;
		RetryEvery = retryEvery;
	}

	public bool Enabled { get; }

	public byte NumberOfTries { get; }

	public TimeSpan RetryEvery { get; }
}
