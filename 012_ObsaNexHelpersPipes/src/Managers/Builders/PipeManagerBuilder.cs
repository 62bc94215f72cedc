using Microsoft.Extensions.Logging.Abstractions;
using ObsaNex.Helpers.Pipes.Options;
using ObsaNex.Helpers.StreamManagers;
using System;
using System.Linq;

namespace ObsaNex.Helpers.Pipes.Managers.Builders;

/// <summary>
/// Builds a PipeManager from the default options with the chosen changes.
/// </summary>
public sealed class PipeManagerBuilder(PipeManagerMode mode)
{
	private readonly PipeManagerOptions _options = new(mode);

	public PipeManagerBuilder WithEchoClient()
	{
		_options.IsEchoClient = true;
		return this;
	}

	/// <summary>
	/// First reads firstPipeName and Second reads secondPipeName.
	/// </summary>
	public PipeManagerBuilder WithNames(string firstPipeName, string secondPipeName)
	{
		_options.FirstPipeName = firstPipeName;
		_options.SecondPipeName = secondPipeName;
		return this;
	}

	public PipeManagerBuilder WithoutTimeout()
	{
		_options.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
		return this;
	}

	public PipeManagerBuilder WithoutPings()
	{
		_options.PingEnabled = false;
		return this;
	}

	/// <summary>
	/// A numberOfTries of 0 retries without limit.
	/// </summary>
	public PipeManagerBuilder WithReconnection(TimeSpan retryEvery, byte numberOfTries)
	{
		_options.ReconnectPolicy = new PipeReconnectOptions(true, numberOfTries, retryEvery);
		return this;
	}

	public IPipeManager Build()
		=> new PipeManager(_options, NullLogger<PipeManager>.Instance, new DataContractStreamManager(PipeManager.DefaultTypes.Concat(_options.KnownTypes)));
}
