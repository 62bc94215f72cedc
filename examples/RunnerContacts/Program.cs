// RunnerContacts: the Runner core's README example. It does what the Runner (not in the repository) does
// with its contacts: it loads them from a folder, creates or edits a Master connection, a local task, a
// Master task and a Master-task impact through their dialogs' view models, checks the connection against a
// Master, and saves every contact back. A second run finds the contacts the first one saved.
//   RunnerContacts <contacts folder> <Master address> <login> <password>
using System.Reactive;
using System.Reactive.Linq;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Repositories;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Services;
using Runner.Core.ViewModels;
using Splat;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: RunnerContacts <contacts folder> <Master address> <login> <password>");
    return 2;
}

var store = new FileContactRepository(Path.GetFullPath(args[0]));
var service = new ContactService(store);
Locator.CurrentMutable.RegisterConstant<IContactService>(service);
Console.WriteLine($"stored contacts: {string.Join(", ", store.Contacts.Select(x => $"{x.DisplayStyle.DisplayName} ({x.GetType().Name})"))}");
var project = Path.Combine(AppContext.BaseDirectory, "main.evvivio");

// The Master connection: created on the first run, edited on the next ones; its check reaches the Master.
var connection = store.Contacts.OfType<MasterConnectionContact>().FirstOrDefault();
var connectionDialog = new EditMasterConnectionViewModel(connection, store.GetContactDisplayNames());
connectionDialog.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
Console.WriteLine($"connection dialog: '{connectionDialog.DisplayName}' {connectionDialog.Address} login '{connectionDialog.Login}'");
(connectionDialog.DisplayName, connectionDialog.Address, connectionDialog.Login, connectionDialog.Password) = ("Master", args[1], args[2], args[3]);
await connectionDialog.ConnectionTestCommand.Execute();
Console.WriteLine($"connection check: {connectionDialog.ConnectionTestText} {connectionDialog.MasterVersionText}");
await connectionDialog.ApplyChangesCommand.Execute();
connection = (MasterConnectionContact)connectionDialog.Contact;
store.Save(connection);
Console.WriteLine($"connection: {connectionDialog.DialogResult}, password stored as {connection.PasswordHash.Length} encrypted bytes");

// A local task: Apply refuses a name in use, then takes the project chosen in the file dialog.
var local = store.Contacts.OfType<LocalTaskContact>().FirstOrDefault() ?? NewContact(new LocalTaskContact(), "Sum of numbers");
var localDialog = new EditLocalTaskContactViewModel(local, store.GetContactDisplayNames(), store.Contacts.OfType<ITaskContact>().Select(x => x.ProjectFilename).ToList());
localDialog.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
localDialog.ShowFileDialog.RegisterHandler(c => c.SetOutput(project));
localDialog.DisplayName = "Master";
await localDialog.ApplyChangesCommand.Execute();
Console.WriteLine($"local task named 'Master': {localDialog.ErrorText}");
localDialog.DisplayName = local.DisplayStyle.DisplayName;
localDialog.WriteRobotStepsToHistory = !localDialog.WriteRobotStepsToHistory;
await localDialog.ChangeProjectPathCommand.Execute();
await localDialog.ApplyChangesCommand.Execute();
store.Save(local);
Directory.CreateDirectory(local.Paths.ContactDirectory);
File.WriteAllBytes(Path.Combine(local.Paths.ContactDirectory, "icon.png"), IconHelper.GetIcon(local.DisplayStyle));
Console.WriteLine($"local task: {localDialog.DialogResult}, '{local.DisplayStyle.DisplayName}' runs {local.ProjectFilename}, history {local.WriteRobotStepsToHistory}, icon '{local.DisplayStyle.IconLetters}' in {local.Paths.ContactDirectory}");

// A Master task: each run stores a new download of its project, so from the second run on the previous
// one is kept for rollback. The dialog renames "Invoices" to "Bills", and the store moves its folder.
var task = store.Contacts.OfType<MasterTaskContact>().FirstOrDefault() ?? NewContact(new MasterTaskContact(), "Invoices");
var version = task.Version is null ? "1.0" : $"1.{int.Parse(task.Version.Split('.')[1]) + 1}";
await service.UpdateProjectAsync(task, new MasterTaskInfo
{
    MasterConnectionContactId = connection.Guid, MasterConnectionName = connection.DisplayStyle.DisplayName,
    Project = File.ReadAllBytes(project), ProjectId = "invoices", ProjectName = "main.evvivio", ActualVersion = version, DownloadDateTime = DateTime.Now,
});
var taskDialog = new EditMasterTaskContactViewModel(task, store.GetContactDisplayNames(), [task.ProjectFilename]);
taskDialog.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
Console.WriteLine($"Master task '{taskDialog.DisplayName}' version {taskDialog.Version}: active {taskDialog.IsActiveContact}, rollback {taskDialog.HasRollback} {taskDialog.RollbackVersion}");
taskDialog.DisplayName = "Bills";
await taskDialog.ApplyChangesCommand.Execute();
store.Save(task);
Console.WriteLine($"Master task: {taskDialog.DialogResult}, project {task.ProjectFilename} ({File.Exists(task.ProjectFilename)})");
if (taskDialog.HasRollback && await taskDialog.RollbackProjectAsync())
{
    Console.WriteLine($"Master task rolled back to version {task.Version}");
}

// A Master-task impact: the user's name sticks until the name is reset to the task's name on the Master.
var impact = store.Contacts.OfType<MasterTaskImpactContact>().FirstOrDefault()
             ?? NewContact(new MasterTaskImpactContact { TaskNameOnMaster = "Invoices" }, "Invoices on the Master");
var impactDialog = new EditMasterTaskImpactContactViewModel(impact, store);
impactDialog.CloseWindow.RegisterHandler(c => c.SetOutput(Unit.Default));
if (impact.NameWasChangedByUser)
{
    await impactDialog.ResetDisplayNameCommand.Execute();
}
else
{
    impactDialog.DisplayName = "My invoices";
}
await impactDialog.ApplyChangesCommand.Execute();
store.Save(impact);
Console.WriteLine($"impact: {impactDialog.DialogResult}, '{impact.DisplayStyle.DisplayName}', named by the user {impact.NameWasChangedByUser}");
return 0;

static T NewContact<T>(T contact, string name) where T : IContact
{
    contact.DisplayStyle.DisplayName = name;
    contact.DisplayStyle.IconLetters = IconHelper.GetIconSymbols(name);
    return contact;
}
