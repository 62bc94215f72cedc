using ObsaNex.MasterConnection.MasterConnectors;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Repositories;
using Runner.Core.Contacts.Tasks;
using Xunit;

namespace Runner.Tests;

public sealed class StoreTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("runner-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void ContactsSaved_AreLoadedByTheNextStore_WithTheirKindsAndValues()
    {
        var store = new FileContactRepository(_folder);
        var connection = new MasterConnectionContact { DisplayStyle = { DisplayName = "Master" }, Address = "http://m/", PasswordHash = MasterPasswordEncryption.EncryptPassword("pw") };
        store.Save(new LocalTaskContact { DisplayStyle = { DisplayName = "Local", IconLetters = "LO" }, ProjectFilename = "/p/a.evvivio", WriteRobotStepsToHistory = true });
        store.Save(connection);
        store.Save(new MasterTaskContact { DisplayStyle = { DisplayName = "Remote" }, MasterConnectionGuid = connection.Guid, Version = "1.2" });
        store.Save(new MasterTaskImpactContact { DisplayStyle = { DisplayName = "Impact" }, TaskNameOnMaster = "Impact", NameWasChangedByUser = true });

        var next = new FileContactRepository(_folder);

        Assert.Equal(["Impact", "Local", "Master", "Remote"], next.GetContactDisplayNames().Order());
        var local = next.Contacts.OfType<LocalTaskContact>().Single();
        Assert.Equal(("LO", "/p/a.evvivio", true), (local.DisplayStyle.IconLetters, local.ProjectFilename, local.WriteRobotStepsToHistory));
        Assert.Equal("pw", MasterPasswordEncryption.DecryptPassword(next.Contacts.OfType<MasterConnectionContact>().Single().PasswordHash));
        var remote = next.Contacts.OfType<MasterTaskContact>().Single();
        Assert.Equal((connection.Guid, "1.2"), (remote.MasterConnectionGuid, remote.Version));
        Assert.Equal(Path.Combine(_folder, "Remote", "Project"), ((MasterTaskContactPaths)remote.Paths).ProjectDirectory);
        Assert.True(next.Contacts.OfType<MasterTaskImpactContact>().Single().NameWasChangedByUser);
    }
}
