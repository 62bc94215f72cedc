namespace ObsaNex.Helpers.Pipes.Utils;

public static class PipeNameHelper
{
	/// <summary>
	/// The pipe the web host's echo server listens on (PipeManagerOptions.EchoServerPipeName's
	/// default).
	/// </summary>
	public static string GetEchoServerPipeName() => "EvvivioPipeServer";

	/// <summary>
	/// The pair for one instance id, as (reading, sending) from the First side. The Second side
	/// passes the same pair to WithNames and so reads what First sends.
	/// </summary>
	public static (string ReadPipeName, string SendPipeName) GetPipeNames(string instanceId)
		=> ($"EvvivioPipe1_{instanceId}", $"EvvivioPipe2_{instanceId}");
}
