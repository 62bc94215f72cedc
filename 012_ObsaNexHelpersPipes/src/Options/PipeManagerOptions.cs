/*
 * Settings for a pipe manager: pipe names, known types, ping rate, timeout, reconnect policy and
 * the echo server or client roles. The mode decides which of the two named pipes this side reads
 * and which it writes, and the two ends are crossed, so one side of each mode talk to each other.
 */
using ObsaNex.Helpers.Pipes.Messages;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace ObsaNex.Helpers.Pipes.Options;

public class PipeManagerOptions(PipeManagerMode managerMode)
{
	public string EchoServerPipeName { get; set; } = "EvvivioPipeServer";

	public string FirstPipeName { get; set; } = "EvvivioPipe1";

	public string SecondPipeName { get; set; } = "EvvivioPipe2";

	public IEnumerable<Type> KnownTypes { get; set; } = [];

	public TimeSpan PingRate { get; set; } = TimeSpan.FromSeconds(1);

	public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

	public bool PingEnabled { get; set; } = true;

	public PipeReconnectOptions ReconnectPolicy { get; set; } = PipeReconnectOptions.EverySecondForever;

	public bool IsEchoServer { get; set; }

	public bool IsEchoClient { get; set; }

	public Action<IHandshakeMessage> EchoServerCallback { get; set; }

	public PipeManagerMode ManagerMode { get; set; } = managerMode;

	/// <summary>
	/// First reads FirstPipeName and Second reads SecondPipeName; any other mode throws
	/// NotSupportedException.
	/// </summary>
	public string ReadingPipeName
	{
		get
		{
			return ManagerMode switch
			{
				PipeManagerMode.First => FirstPipeName,
				PipeManagerMode.Second => SecondPipeName,
				_ => throw new NotSupportedException(),
			};
		}
	}

	/// <summary>
	/// Mirror of ReadingPipeName: a First side writes into SecondPipeName, which is the pipe a
	/// Second side reads, and the reverse holds for Second.
	/// </summary>
	public string WritingPipeName
	{
		get
		{
			return ManagerMode switch
			{
				PipeManagerMode.First => SecondPipeName,
				PipeManagerMode.Second => FirstPipeName,
				_ => throw new NotSupportedException(),
			};
		}
	}
}
