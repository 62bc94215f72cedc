using Microsoft.AspNetCore.SignalR.Client;
using ObsaNex.MasterConnection;
using ObsaNex.MasterConnection.Helpers;
using Xunit;

namespace Master.Tests;

public class HubConnectionTests
{
    private sealed class MachineHubFactory(Uri instanceUri, string machineId) : HubConnectionFactory(new HttpClient(), instanceUri, machineId)
    {
        protected override Uri GetHubUri() => new(InstanceUri, "runnerHub");
        protected override Uri GetAccessTokenUri() => new(InstanceUri, "api/Token/Machine");
        public (HubConnection Connection, IAccessToken AccessToken) Create() => GetHubConnection(new ObsaNex.MasterConnection.HubConnectionOptions { UseWebSockets = true });
    }

    private sealed class UserHubFactory(Uri instanceUri, string userName, string password) : HubApiConnectionFactory(new HttpClient(), instanceUri, userName, password)
    {
        protected override Uri GetHubUri() => new(InstanceUri, "runnerHub");
        protected override Uri GetAccessTokenUri() => new(InstanceUri, "api/Token/User");
        public (HubConnection Connection, IAccessToken AccessToken) Create() => GetHubConnection(null!);
    }

    [Fact]
    public async Task Factories_ConnectByMachineKeyAndByUser()
    {
        using var server = new StandIn();
        var (byUser, userToken) = new UserHubFactory(server.Address, "admin", "admin").Create();
        await byUser.StartAsync();
        Assert.True(userToken.ValidTo > DateTimeOffset.UtcNow);
        Assert.Equal("", await byUser.InvokeAsync<string>("GetLicense"));
        await byUser.DisposeAsync();

        var (_, machineToken) = new MachineHubFactory(server.Address, "agent-1").Create();
        IHubConnection byMachine = new HubConnectionFactoryNew().CreateConnection(new HubConnectionFactoryOptions
        {
            ConnectionUri = new Uri(server.Address, "runnerHub"),
            UseWebSockets = true,
            AccessTokenProvider = async () => { await machineToken.RefreshAsync(); return machineToken.Value; },
        });
        await byMachine.StartAsync();
        Assert.Equal("", await byMachine.InvokeCoreAsync("GetLicense", typeof(string), []));
        await ((HubConnectionWrapper)byMachine).DisposeAsync();
    }

    [Fact]
    public async Task PersistentInvoker_DeliversACallMadeWhileTheServerIsDown()
    {
        using var server = new StandIn();
        var (connection, _) = new MachineHubFactory(server.Address, "agent-1").Create();
        await connection.StartAsync();
        var invoker = new PersistentInvoker(connection);

        server.Stop();
        while (connection.State == HubConnectionState.Connected)
            await Task.Delay(50);
        Task<string> call = invoker.PersistInvokeAsync<string>("GetLicense");
        await Task.Delay(1000);
        Assert.False(call.IsCompleted);

        server.Start();
        Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(30))));
        Assert.Equal("", await call);
        await connection.DisposeAsync();
    }
}
