using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Text;
using BR.Master.Queues;
using Microsoft.AspNetCore.Http;
using ObsaNex.MasterConnection.MasterConnectors;
using Refit;
using Xunit;

namespace Master.Tests;

public class MasterConnectorTests
{
    [Fact]
    public async Task Connect_ReadsTheServerVersion_AndTheLicenceIsRefused()
    {
        using var server = new StandIn("--Login", "runner", "--Password", "pw", "--Version", "2.5.1");
        var connector = new MasterConnector(server.Address, "runner", "pw");

        await connector.ConnectAsync();

        Assert.Equal(new Version(2, 5, 1), connector.MasterVersion);
        Assert.Null(await connector.LockLicenseAsync());
        await connector.UnlockLicenseAsync(new CompetitveLicense { Key = "k", Value = "v" });
        await connector.DisconnectAsync();
    }

    [Fact]
    public async Task Token_CarriesTheServerExpiry_AndIsRenewedWithinAMinuteOfIt()
    {
        using var server = new StandIn("--TokenLifetimeSeconds", "61");
        var connector = new MasterConnector(server.Address, "admin", "admin");

        await connector.ConnectAsync();
        JwtSecurityToken first = new JwtSecurityTokenHandler().ReadJwtToken(connector.AccessToken);
        Assert.Equal(TimeSpan.FromSeconds(61), first.ValidTo - first.ValidFrom);
        await connector.DisconnectAsync();

        await Task.Delay(1100);
        await connector.ConnectAsync();
        JwtSecurityToken second = new JwtSecurityTokenHandler().ReadJwtToken(connector.AccessToken);
        Assert.True(second.ValidTo > first.ValidTo);
        await connector.DisconnectAsync();
    }

    [Fact]
    public async Task WrongPassword_IsRefused()
    {
        using var server = new StandIn();
        var connector = new MasterConnector(server.Address, "admin", "wrong");

        var refused = await Assert.ThrowsAsync<ApiException>(connector.RequestTokenAsync);
        Assert.Equal(401, (int)refused.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<HttpRequestException>(connector.ConnectAsync)).StatusCode);
        Assert.Null(connector.MasterVersion);
    }

    [Fact]
    public async Task QueueAndIdpCalls_GiveWhatTheServerMadeOfTheirInput()
    {
        using var server = new StandIn();
        var connector = new MasterConnector(server.Address, "admin", "admin");
        await connector.ConnectAsync();
        var item = new QueueItemConfirmApiInputData { QueueItemId = Guid.NewGuid(), IsSuccess = true, OutputData = "{}" };

        await connector.QueueApi.ConfirmQueueItemProcessFinishExtAsync(item, default);
        var again = await Assert.ThrowsAsync<Exception>(() => connector.QueueApi.ConfirmQueueItemProcessFinishExtAsync(item, default));
        Assert.Equal($"Queue item {item.QueueItemId} is already confirmed.", again.Message);

        string? recognized = await connector.IdpApi.RecognizeAsync("invoice", File("a.txt", "total 42"));
        Assert.Equal("""{"name":"invoice","fileName":"a.txt","text":"total 42"}""", recognized);
        string? id = await connector.IdpApi.FilesAsync("intake", File("b.txt", "line"));
        Assert.Equal("""{"name":"intake","fileName":"b.txt","text":"line"}""", await connector.IdpApi.GetResultItemByIdAsync(id!, default));
        await connector.DisconnectAsync();
    }

    private static IFormFile File(string name, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", name);
    }
}
