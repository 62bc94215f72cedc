using CodeContractor.JsonServices;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaNex.Helpers.Pipes.Services;

public interface IWebHostMessageService
{
	string DefaultSpinner { get; }

	Task ConnectToWebHostAsync();

	Task<string> SendWebHostMessageAndWaitAsync(WebHostMessage message, CancellationToken cancellationToken = default);

	Task<string> SendMessageAndWaitSourceAsync(object message, CancellationToken cancellationToken = default);

	Task<JsonObject> SendMessageAndWaitAsync(object message, CancellationToken cancellationToken = default, bool isInfinite = false);

	string GetInstanceId();

	void ManualReset();

	void SetErrorConnection();
}
