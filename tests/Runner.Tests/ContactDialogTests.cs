using System.Reactive;
using System.Reactive.Linq;
using MasterApiVersions;
using Master.Tests;
using ObsaNex.MasterConnection.MasterConnectors;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Repositories;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Localization;
using Runner.Core.Util;
using Runner.Core.ViewModels;
using Xunit;

namespace Runner.Tests;

public sealed class ContactDialogTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("runner-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task Impact_ResetGivesTheUniqueTaskName_AndOnlyAUsersNameCountsAsChangedByTheUser()
    {
        var store = new FileContactRepository(_folder);
        store.Save(new LocalTaskContact { DisplayStyle = { DisplayName = "Invoice" } });
        var impact = new MasterTaskImpactContact { TaskNameOnMaster = "Invoice", DisplayStyle = { DisplayName = "My bills", IconLetters = "MB" } };
        store.Save(impact);

        var vm = Dialog(impact, store);
        Assert.True(await vm.ResetDisplayNameCommand.CanExecute.FirstAsync());
        await vm.ResetDisplayNameCommand.Execute();
        Assert.Equal("Invoice (2)", vm.DisplayName);
        await vm.ApplyChangesCommand.Execute();
        Assert.Equal(DialogResult.Applied, vm.DialogResult);
        Assert.Equal(("Invoice (2)", false), (impact.DisplayStyle.DisplayName, impact.NameWasChangedByUser));

        vm = Dialog(impact, store);
        vm.DisplayName = "Invoice";
        await vm.ApplyChangesCommand.Execute();
        Assert.Equal(Resources.EditContact_ApplyChanges_NameOccupied, vm.ErrorText);
        vm.DisplayName = "Mine";
        await vm.ApplyChangesCommand.Execute();
        Assert.True(impact.NameWasChangedByUser);

        vm = Dialog(new MasterTaskImpactContact { TaskNameOnMaster = "Report", DisplayStyle = { DisplayName = "Report", IconLetters = "RE" } }, store);
        Assert.False(await vm.ResetDisplayNameCommand.CanExecute.FirstAsync());
    }

    [Fact]
    public async Task Connection_CheckAgainstTheMaster_ReportsASuitableVersion_OrAFailure()
    {
        using var server = new StandIn("--Login", "runner", "--Password", "pw", "--Version", "2.5.1");
        var vm = new EditMasterConnectionViewModel(null, []) { Address = server.Address.ToString().TrimEnd('/'), Login = "runner", Password = "pw" };

        await vm.ConnectionTestCommand.Execute();
        Assert.Equal((Resources.EditConnection_CheckConnection_SuccessfulConnectionCheck, true), (vm.ConnectionTestText, vm.IsSuccessfulConnection));
        Assert.Equal((Resources.EditConnection_CheckConnection_SuitableEvvivioMasterVersion + "2.5.1", true), (vm.MasterVersionText, vm.IsMasterVersionOk));

        vm.Password = "wrong";
        await vm.ConnectionTestCommand.Execute();
        Assert.Equal((Resources.EditConnection_CheckConnection_UnsuccessfulConnectionCheck, false, ""), (vm.ConnectionTestText, vm.IsSuccessfulConnection, vm.MasterVersionText));
    }

    [Fact]
    public async Task Connection_CheckReportsAMasterOlderThanTheRunnerNeeds()
    {
        const string older = "0.9";
        Assert.True(new Version(older) < ApiVersions.Runner);
        using var server = new StandIn("--Version", older);
        var vm = new EditMasterConnectionViewModel(null, []) { Address = server.Address.ToString(), Login = "admin", Password = "admin" };

        await vm.ConnectionTestCommand.Execute();

        Assert.True(vm.IsSuccessfulConnection);
        Assert.Equal((Resources.EditConnection_CheckConnection_OutdatedEvvivioMasterVersion + older, false), (vm.MasterVersionText, vm.IsMasterVersionOk));
    }

    [Fact]
    public async Task Connection_ApplyStoresThePasswordEncrypted_AndCancelRestoresTheFields()
    {
        var vm = new EditMasterConnectionViewModel(null, []) { DisplayName = "Master", Address = "http://master.test/", Login = "runner", Password = "pa55", AutoConnect = true };
        vm.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
        await vm.ApplyChangesCommand.Execute();
        var model = (MasterConnectionContact)vm.Contact;
        Assert.Equal(DialogResult.Successful, vm.DialogResult);
        Assert.NotEqual("pa55"u8.ToArray(), model.PasswordHash);
        Assert.Equal("pa55", MasterPasswordEncryption.DecryptPassword(model.PasswordHash));

        var edit = new EditMasterConnectionViewModel(model, ["Master"]);
        edit.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
        Assert.Equal(("Master", "http://master.test/", "runner", "pa55", true), (edit.DisplayName, edit.Address, edit.Login, edit.Password, edit.AutoConnect));
        (edit.Address, edit.Password) = ("http://other.test/", "changed");
        await edit.CancelChangesCommand.Execute();
        Assert.Equal((DialogResult.Cancel, "http://master.test/", "pa55"), (edit.DialogResult, edit.Address, edit.Password));
    }

    private static EditMasterTaskImpactContactViewModel Dialog(MasterTaskImpactContact impact, IContactRepository store)
    {
        var vm = new EditMasterTaskImpactContactViewModel(impact, store);
        vm.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
        return vm;
    }
}
