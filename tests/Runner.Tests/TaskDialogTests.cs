using System.Reactive;
using System.Reactive.Linq;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Repositories;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Localization;
using Runner.Core.Services;
using Runner.Core.Util;
using Runner.Core.ViewModels;
using Splat;
using Xunit;

// The store sets the contacts' root folder, and the Master task dialog finds the contact service in Splat: both are global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Runner.Tests;

public sealed class TaskDialogTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("runner-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task LocalTask_ApplyRefusesATakenName_AnEmptyPath_AndATakenPath_ThenWritesTheModel()
    {
        var model = new LocalTaskContact { DisplayStyle = { DisplayName = "Invoices" }, ProjectFilename = "/p/a.evvivio" };
        var vm = new EditLocalTaskContactViewModel(model, ["Invoices", "Mail"], ["/p/a.evvivio", "/p/b.evvivio"]);
        var chosen = new Queue<string>(["", "/p/b.evvivio", "/p/c.evvivio"]);
        vm.ShowFileDialog.RegisterHandler(c => c.SetOutput(chosen.Dequeue()));
        vm.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));

        vm.DisplayName = "Mail";
        await vm.ApplyChangesCommand.Execute();
        Assert.Equal(Resources.EditContact_ApplyChanges_NameOccupied, vm.ErrorText);

        vm.DisplayName = "Reports";
        foreach (var error in new[] { Resources.EditContact_ApplyChanges_EmptyProjectPath, Resources.EditContact_ApplyChanges_PathOccupied })
        {
            await vm.ChangeProjectPathCommand.Execute();
            await vm.ApplyChangesCommand.Execute();
            Assert.Equal(error, vm.ErrorText);
            Assert.Equal(DialogResult.None, vm.DialogResult);
            Assert.Equal("/p/a.evvivio", model.ProjectFilename);
        }

        await vm.ChangeProjectPathCommand.Execute();
        vm.DisplayIconBackgroundIndex = 3;
        vm.WriteRobotStepsToHistory = true;
        await vm.ApplyChangesCommand.Execute();
        Assert.Equal(DialogResult.OK, vm.DialogResult);
        Assert.Equal(("Reports", "/p/c.evvivio", true), (model.DisplayStyle.DisplayName, model.ProjectFilename, model.WriteRobotStepsToHistory));
        Assert.Equal(IconHelper.GetListOfColors()[3].ToString(), model.DisplayStyle.IconBackground);
    }

    [Fact]
    public async Task LocalTask_CancelRestoresTheFieldsFromTheModel()
    {
        var model = new LocalTaskContact { DisplayStyle = { DisplayName = "Invoices", IconLetters = "IN" }, Description = "monthly", ProjectFilename = "/p/a.evvivio" };
        var vm = new EditLocalTaskContactViewModel(model, ["Invoices"], ["/p/a.evvivio"]);
        vm.ShowFileDialog.RegisterHandler(c => c.SetOutput("/p/z.evvivio"));
        vm.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
        await vm.ChangeProjectPathCommand.Execute();
        (vm.DisplayName, vm.Description, vm.DisplayIconLetters, vm.WriteRobotStepsToHistory) = ("Other", "changed", "XY", true);

        await vm.CancelChangesCommand.Execute();

        Assert.Equal(DialogResult.Cancel, vm.DialogResult);
        Assert.Equal(("Invoices", "monthly", "IN", false, "/p/a.evvivio"), (vm.DisplayName, vm.Description, vm.DisplayIconLetters, vm.WriteRobotStepsToHistory, vm.ProjectPath));
        Assert.Equal(("Invoices", "/p/a.evvivio"), (model.DisplayStyle.DisplayName, model.ProjectFilename));
    }

    [Fact]
    public async Task MasterTask_ApplyRenamesTheTaskFolder_AndTheStoreMovesIt()
    {
        var (store, service, task) = await DownloadedTwice();
        var vm = Dialog(store, task);

        vm.DisplayName = "Bills";
        await vm.ApplyChangesCommand.Execute();
        store.Save(task);

        Assert.Equal(DialogResult.Ok, vm.DialogResult);
        Assert.Equal(Path.Combine(_folder, "Bills", "Project", "main.evvivio"), task.ProjectFilename);
        Assert.Equal("version 1.1", File.ReadAllText(task.ProjectFilename));
        Assert.False(Directory.Exists(Path.Combine(_folder, "Invoices")));
        Assert.True(service.HasRollback(task));
    }

    [Fact]
    public async Task MasterTask_RollbackPutsThePreviousDownloadBack_Once()
    {
        var (store, service, task) = await DownloadedTwice();
        var vm = Dialog(store, task);
        Assert.Equal((true, "1.0", true), (vm.HasRollback, vm.RollbackVersion, vm.IsActiveContact));

        Assert.True(await vm.RollbackProjectAsync());

        Assert.Equal(("version 1.0", "1.0", "1.0"), (File.ReadAllText(task.ProjectFilename), task.Version, vm.Version));
        Assert.False(vm.HasRollback);
        var again = Dialog(new FileContactRepository(_folder), task);
        Assert.False(again.HasRollback);
        Assert.False(await again.RollbackProjectAsync());
    }

    private async Task<(FileContactRepository, ContactService, MasterTaskContact)> DownloadedTwice()
    {
        var store = new FileContactRepository(_folder);
        var service = new ContactService(store);
        Locator.CurrentMutable.RegisterConstant<IContactService>(service);
        var connection = new MasterConnectionContact { DisplayStyle = { DisplayName = "Master" } };
        store.Save(connection);
        var task = new MasterTaskContact { DisplayStyle = { DisplayName = "Invoices" } };
        foreach (var version in new[] { "1.0", "1.1" })
        {
            await service.UpdateProjectAsync(task, new MasterTaskInfo
            {
                MasterConnectionContactId = connection.Guid, Project = System.Text.Encoding.UTF8.GetBytes("version " + version),
                ProjectName = "main.evvivio", ProjectId = "p1", ActualVersion = version, MasterConnectionName = "Master", DownloadDateTime = DateTime.Now,
            });
        }
        return (store, service, task);
    }

    private static EditMasterTaskContactViewModel Dialog(FileContactRepository store, MasterTaskContact task)
    {
        var vm = new EditMasterTaskContactViewModel(task, store.GetContactDisplayNames(), [task.ProjectFilename]);
        vm.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
        return vm;
    }
}
