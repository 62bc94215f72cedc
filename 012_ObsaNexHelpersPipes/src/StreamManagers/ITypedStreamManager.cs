using System.IO;
using System.Threading.Tasks;

namespace ObsaNex.Helpers.StreamManagers;

/// <summary>
/// Reads and writes whole typed messages on a pair of streams.
/// </summary>
public interface ITypedStreamManager
{
	void BindToStreams(Stream readingStream, Stream writingStream);

	Task WriteAsync(object message);

	/// <summary>
	/// Reads the next message from data, or from the bound reading stream when data is null.
	/// </summary>
	Task<dynamic> ReadAsync(Stream data = null!);
}
