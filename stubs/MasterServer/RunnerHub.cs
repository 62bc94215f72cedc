// Stand-in for the Master server's runner hub: the two calls ObsaNex.MasterConnection makes.
// There is no licence pool here: GetLicense always refuses (an empty answer), as a licence server does here.
using Microsoft.AspNetCore.SignalR;

namespace MasterServer;

public sealed class RunnerHub(ILogger<RunnerHub> logger) : Hub
{
    public string GetLicense()
    {
        logger.LogInformation("GetLicense from {User}: refused, no licence to lend", Context.UserIdentifier);
        return string.Empty;
    }

    public void UnlockLicense(string key)
    {
        logger.LogInformation("UnlockLicense {Key} from {User}: no licence was lent under it", key, Context.UserIdentifier);
    }
}
