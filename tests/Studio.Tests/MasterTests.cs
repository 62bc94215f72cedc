using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BR.Master.Enum;
using Master.Tests;
using ObsaNex.MasterConnection.MasterConnectors;
using ReactiveUI;
using Studio.Interactions;
using Studio.MasterServer;
using Studio.Settings;
using Studio.ViewModels.Creation;
using Studio.ViewModels.Master;
using Studio.ViewModels.Master.Projects.Setup;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using Xunit;

namespace Studio.Tests;

/// <summary>The Studio against the stand-in Master (stubs/MasterServer) started on a free port.</summary>
public sealed class MasterTests : IDisposable
{
    private readonly StandIn _master = new();
    private readonly List<Exception> _connectionErrors = new();
    private readonly List<Exception> _licenceErrors = new();
    private readonly List<IDisposable> _handlers = new();

    public MasterTests()
    {
        _handlers.Add(MessageInteractions.MasterBackgroundConnectionError.RegisterHandler(c => { _connectionErrors.Add(c.Input); c.SetOutput(Unit.Default); }));
        _handlers.Add(MessageInteractions.MasterProjectUploadError.RegisterHandler(c => { _connectionErrors.Add(c.Input); c.SetOutput(Unit.Default); }));
    }

    public void Dispose()
    {
        Wait(UserConnection.Instance.DisconnectAsync());
        ApplicationSettings.Default.AutoConnectToMaster = false;
        _handlers.ForEach(h => h.Dispose());
        _master.Dispose();
    }

    [AvaloniaFact]
    public void Connect_fails_with_a_wrong_password_and_connects_with_the_right_one()
    {
        _handlers.Add(MessageInteractions.CompetitiveLicenseError.RegisterHandler(c => { _licenceErrors.Add(c.Input); c.SetOutput(Unit.Default); }));
        var panel = new MasterConnectPanelViewModel(new MasterConnectionHostViewModel(), UserConnection.Instance)
        {
            ServerAddress = _master.Address.ToString(), UserName = "admin", Password = "wrong"
        };

        Assert.ThrowsAny<Exception>(() => Wait(panel.Connect.Execute().ToTask()));
        PumpUntil(() => _connectionErrors.Count > 0);
        Assert.Equal("Invalid login or password.", Assert.Single(_connectionErrors).Message);
        Assert.Equal(ConnectionStatus.Disconnected, panel.Status);

        panel.Password = "admin";
        Wait(panel.Connect.Execute().ToTask());
        Assert.Equal(ConnectionStatus.Connected, panel.Status);
        Assert.Equal("admin", MasterPasswordEncryption.DecryptPassword(ApplicationSettings.Default.MasterPassword));
        // Auto-connect ticked while connected (Connect can't run) is kept too.
        panel.AutoConnectToMaster = true;
        Assert.True(ApplicationSettings.Default.AutoConnectToMaster);

        Wait(panel.Disconnect.Execute().ToTask());
        Assert.Equal(ConnectionStatus.Disconnected, UserConnection.Instance.Status);
        Assert.Null(UserConnection.Instance.Projects);
    }

    [AvaloniaFact]
    public void A_refused_competitive_licence_shows_the_licence_message()
    {
        var opened = new List<Window>();
        using var _ = Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => opened.Add(window));
        var connecting = UserConnection.Instance.ConnectAsync(_master.Address, "admin", "admin");
        PumpUntil(() => opened.Count > 0);

        // App's handler: the refusal, then the hint of the local licence check (no licence file here).
        var box = Assert.Single(opened);
        Assert.Contains(box.GetVisualDescendants().OfType<TextBlock>(), t => t.Text ==
            Localization.Messages.MessageBox_NoCompetitiveLicense_Message + " " + Localization.Messages.MessageBox_NoCompetitiveLicense_UseLocal);
        box.Close();
        Wait(connecting);
        Assert.Equal(ConnectionStatus.Connected, UserConnection.Instance.Status);
    }

    [AvaloniaFact]
    public async Task The_project_tree_links_a_created_Master_project_and_uploads_it_with_the_version_check()
    {
        Connect();
        var folder = NewProjectFolder();
        var screen = await OpenProject(Path.Combine(folder, "main.evvivio"));
        var content = screen.ProjectTreePanel.MainContent;
        MasterProjectSetupViewModel setup = null;
        content.ShowProjectSetupDialog.RegisterHandler(async c =>
        {
            setup = c.Input;
            await setup.CreateProject.Execute();
            var creating = Assert.IsType<MasterProjectCreatingViewModel>(setup.Router.GetCurrentViewModel());
            creating.Name = "Bills";
            creating.Description = "monthly bills";
            await creating.Create.Execute();
            c.SetOutput(true);
        });
        Wait(content.UploadProjectToMaster.Execute().ToTask());
        Assert.Equal("Bills", setup.Project.Name);
        var panel = screen.ProjectTreePanel;
        var upload = Assert.IsType<ProjectTreeUploadContentViewModel>(panel.Router.GetCurrentViewModel());
        Assert.Equal("Bills", upload.TargetProjectName);
        Assert.Null(upload.TargetProjectVersion);

        upload.NewProjectVersionText = "0.9";
        Assert.Equal(InvalidUploadReason.MinimumVersion, upload.InvalidUploadReason);
        upload.NewProjectVersionText = "one";
        Assert.Equal(InvalidUploadReason.InvalidVersionFormat, upload.InvalidUploadReason);
        upload.NewProjectVersionText = "1.1";
        Assert.Null(upload.InvalidUploadReason);
        Wait(upload.UploadProject.Execute().ToTask());
        Assert.Equal(new Version(1, 1), upload.TargetProjectVersion);
        // The uploaded version is now the Master's: the same one again is refused.
        Assert.Equal(InvalidUploadReason.LowerThanTargetVersion, upload.InvalidUploadReason);

        // The Master refuses it too (another Studio uploaded first).
        var stale = new ProjectTreeUploadContentViewModel(panel, UserConnection.Instance, folder, setup.Project.Id, null) { NewProjectVersionText = "1.0.5" };
        stale.TargetProjectName = "Bills";
        Assert.ThrowsAny<Exception>(() => Wait(stale.UploadProject.Execute().ToTask()));
        PumpUntil(() => _connectionErrors.Count > 0);
        Assert.Contains("not higher", Assert.Single(_connectionErrors).Message);

        var selection = new MasterProjectSelectionViewModel(setup);
        PumpUntil(() => selection.Projects.Count > 0);
        var listed = Assert.Single(selection.Projects);
        Assert.Equal(("Bills", "1.1"), (listed.Name, listed.LatestVersion.Version));
        selection.SelectedProject = listed;
        Wait(selection.Confirm.Execute().ToTask());
        Assert.Equal(listed.Id, setup.Project.Id);

        // Linked: the next upload goes to the same Master project without asking.
        Wait(upload.GoBack.Execute().ToTask());
        Wait(content.UploadProjectToMaster.Execute().ToTask());
        Assert.Equal(new Version(1, 1), Assert.IsType<ProjectTreeUploadContentViewModel>(panel.Router.GetCurrentViewModel()).TargetProjectVersion);
    }

    [AvaloniaFact]
    public async Task With_the_nupkg_format_the_project_uploads_as_a_package_named_and_versioned_as_the_Master_project()
    {
        Connect();
        var folder = NewProjectFolder();
        var screen = await OpenProject(Path.Combine(folder, "main.evvivio"));
        var api = UserConnection.Instance.Projects;
        var project = Wait(api.CreateProjectAsync("Bills", null, MasterProjectType.Project));
        var upload = new ProjectTreeUploadContentViewModel(screen.ProjectTreePanel, UserConnection.Instance, folder, project.Id, null)
            { NewProjectVersionText = "1.2", TargetProjectName = "Bills" };
        ApplicationSettings.Default.UploadMasterFormatArchive = UploadMasterFormatArchive.Nupkg;
        try
        {
            Wait(upload.UploadProject.Execute().ToTask());
        }
        finally
        {
            ApplicationSettings.Default.UploadMasterFormatArchive = UploadMasterFormatArchive.Zip;
        }

        var target = Directory.CreateTempSubdirectory("studio-nupkg-").FullName;
        Wait(api.DownloadAsync(project.Id, "1.2", target));
        Assert.True(File.Exists(Path.Combine(target, "main.evvivio")));
        var metadata = System.Xml.Linq.XDocument.Load(Path.Combine(target, "Bills.nuspec")).Root!.Elements().Single().Elements();
        Assert.Equal(new[] { "Bills", "1.2" }, metadata.Where(e => e.Name.LocalName is "id" or "version").Select(e => e.Value));
    }

    [AvaloniaFact]
    public async Task The_project_tree_saves_user_templates_on_the_Master_and_locally_and_the_wizard_lists_them()
    {
        Connect();
        var folder = NewProjectFolder();
        File.WriteAllText(Path.Combine(folder, "data", "extra.txt"), "x");
        var screen = await OpenProject(Path.Combine(folder, "main.evvivio"));
        var content = screen.ProjectTreePanel.MainContent;
        Action<CreateUserTemplateViewModel> fill = null;
        content.ShowCreateUserTemplateDialog.RegisterHandler(async c =>
        {
            var dialog = Assert.IsType<CreateUserTemplateViewModel>(c.Input);
            fill(dialog);
            c.SetOutput(await dialog.ApplyCommand.Execute());
        });
        var local = Path.Combine(new Project.ProjectTemplateManager().TemplatesDirectory, "My project");
        try
        {
            // A script template with another file, on the Master.
            fill = d =>
            {
                d.PlaceToSave = SavePlaceUserTemplate.Master;
                (d.Name, d.Description, d.Version) = ("Greeting", "says hello", "1.0");
                d.OtherFilePaths = new[] { Path.Combine(folder, "data", "extra.txt") };
            };
            Wait(content.CreateUserTemplate.Execute().ToTask());
            var tab = Assert.Single(new ScriptCreationPageViewModel(NewWizard()).Tabs.OfType<ImportScriptTemplateCreationTabViewModel>());
            PumpUntil(() => tab.Templates.Count > 0);
            tab.SelectedScriptTemplate = Assert.Single(tab.Templates);
            Assert.Equal(("Greeting", "1.0"), (tab.SelectedScriptTemplate.Name, tab.SelectedScriptTemplate.SelectedVersion.Version));
            tab.ScriptDirectoryPath = Directory.CreateTempSubdirectory("studio-script-").FullName;
            tab.ScriptName = "hello";
            Assert.Equal(Path.Combine(tab.ScriptDirectoryPath, "hello.evvivio"), Wait(tab.CreateAsync()));
            Assert.Equal(File.ReadAllText(Path.Combine(folder, "main.evvivio")), File.ReadAllText(Path.Combine(tab.ScriptDirectoryPath, "hello.evvivio")));
            Assert.True(File.Exists(Path.Combine(tab.ScriptDirectoryPath, "extra.txt")));

            // The project as a local template: the New project tab lists it.
            fill = d => { d.IsScriptTemplate = false; (d.Name, d.Description) = ("My project", "the bills"); };
            Wait(content.CreateUserTemplate.Execute().ToTask());
            var newProject = Assert.Single(new ProjectCreationPageViewModel(NewWizard()).Tabs.OfType<NewProjectCreationTabViewModel>());
            var template = Assert.Single(newProject.ProjectTemplates, t => t.Model.Name == "My project").Model;
            Assert.Equal("the bills", template.Description);
            Assert.True(File.Exists(Path.Combine(template.Directory, "main.evvivio")));
        }
        finally
        {
            if (Directory.Exists(local))
                Directory.Delete(local, true);
        }
    }

    [AvaloniaFact]
    public void An_uploaded_project_is_imported_in_the_wizard_into_a_new_folder()
    {
        Connect();
        var api = UserConnection.Instance.Projects;
        var folder = NewProjectFolder();
        var project = Wait(api.CreateProjectAsync("Invoices", null, MasterProjectType.Project));
        Wait(api.UploadAsync(project.Id, folder, new Version(1, 0), "first", true));
        Wait(api.UploadAsync(project.Id, folder, new Version(2, 0), "second", false));
        Wait(api.CreateProjectAsync("Orders", null, MasterProjectType.Project));

        var host = NewWizard();
        var page = new ProjectCreationPageViewModel(host);
        var tab = Assert.Single(page.Tabs.OfType<ImportProjectCreationTabViewModel>());
        page.SelectedTab = tab;
        PumpUntil(() => tab.Projects.Count > 0);
        // A project with no version can't be imported: not listed.
        var item = Assert.Single(tab.Projects);
        tab.NameFilter = "ord";
        Assert.Empty(tab.Projects);
        tab.NameFilter = "INV";
        Assert.Same(item, Assert.Single(tab.Projects));
        // The actual version is chosen first; both can be chosen.
        Assert.Equal("1.0", item.SelectedVersion.Version);
        Assert.Equal(new[] { "2.0", "1.0" }, item.ProjectVersions.Select(v => v.Version));

        tab.SelectedProject = item;
        tab.DirectoryPath = Directory.CreateTempSubdirectory("studio-import-").FullName;
        var created = Wait(page.CreateCommand.Execute().ToTask());
        var target = Path.Combine(tab.DirectoryPath, "Invoices");
        // The folder holds no project file: its script opens.
        Assert.Equal(Path.Combine(target, "main.evvivio"), created);
        Assert.Equal(created, host.CreatedFilePath);
        var expected = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f)).Order();
        Assert.Equal(expected, Directory.GetFiles(target, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(target, f)).Order());
        Assert.Equal(File.ReadAllText(Path.Combine(folder, "main.evvivio")), File.ReadAllText(Path.Combine(target, "main.evvivio")));
    }

    [AvaloniaFact]
    public void A_dependency_version_is_downloaded_into_the_project()
    {
        Connect();
        var api = UserConnection.Instance.Projects;
        var dependency = Wait(api.CreateProjectAsync("Rates", "exchange rates", MasterProjectType.Dependency));
        var source = NewProjectFolder();
        Wait(api.UploadAsync(dependency.Id, source, new Version(1, 0), null, true));
        File.WriteAllText(Path.Combine(source, "main.evvivio"), "{\"Steps\":[1]}");
        Wait(api.UploadAsync(dependency.Id, source, new Version(1, 1), null, true));

        var project = Directory.CreateTempSubdirectory("studio-deps-").FullName;
        var manager = new DependencyManagerViewModel(UserConnection.Instance, project);
        var asked = 0;
        manager.ErrorDuplicateInstallInteraction.RegisterHandler(c => { asked++; c.SetOutput(true); });
        manager.RefreshSelectInteraction.RegisterHandler(c => c.SetOutput(Unit.Default));
        Wait(manager.UpdateDependencyListFromMaster.Execute().ToTask());
        manager.SelectedDependency = Assert.Single(manager.Dependencies);
        Assert.Equal(new[] { "1.1", "1.0" }, manager.SelectedDependency.Versions);
        Assert.False(manager.SelectedDependency.IsCurrentProject);

        manager.SelectedVersion = "1.0";
        Wait(manager.DownloadDependencyFromMaster.Execute().ToTask());
        Assert.Equal("{\"Steps\":[]}", File.ReadAllText(Path.Combine(project, "Dependencies", "Rates", "main.evvivio")));
        Assert.True(Assert.Single(manager.Dependencies).IsCurrentProject);

        // A second download asks first, then replaces the files.
        manager.SelectedVersion = "1.1";
        Wait(manager.DownloadDependencyFromMaster.Execute().ToTask());
        Assert.Equal(1, asked);
        Assert.Equal("{\"Steps\":[1]}", File.ReadAllText(Path.Combine(project, "Dependencies", "Rates", "main.evvivio")));
    }

    private void Connect()
    {
        _handlers.Add(MessageInteractions.CompetitiveLicenseError.RegisterHandler(c => { _licenceErrors.Add(c.Input); c.SetOutput(Unit.Default); }));
        Wait(UserConnection.Instance.ConnectAsync(_master.Address, "admin", "admin"));
    }

    /// <summary>Opens the folder's main.evvivio, the engine example's script, on the project screen (its window stays open: closing asks about the unsaved project).</summary>
    private static async Task<ViewModels.ProjectScreen.ProjectScreenViewModel> OpenProject(string path)
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../../examples/ValvRun/samples/main.evvivio"), path, true);
        var window = StudioStart.CreateMainWindow();
        window.Show();
        var main = (ViewModels.MainViewModel)window.DataContext!;
        await main.WelcomeScreenViewModel.Open(path);
        ApplicationSettings.Default.RecentFiles.Clear();
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<ViewModels.ProjectScreen.ProjectScreenViewModel>(main.Router.GetCurrentViewModel());
    }

    private static FileCreationHostViewModel NewWizard() =>
        new(new Project.ScriptTemplateManager(new System.IO.Abstractions.FileSystem()), new Project.ProjectTemplateManager(), new ApplicationSettings());

    private static string NewProjectFolder()
    {
        var folder = Directory.CreateTempSubdirectory("studio-project-").FullName;
        File.WriteAllText(Path.Combine(folder, "main.evvivio"), "{\"Steps\":[]}");
        Directory.CreateDirectory(Path.Combine(folder, "data"));
        File.WriteAllText(Path.Combine(folder, "data", "rates.csv"), "a;b");
        return folder;
    }

    private static void Pump()
    {
        Dispatcher.UIThread.RunJobs();
        Thread.Sleep(10);
    }

    private static void PumpUntil(Func<bool> done)
    {
        for (var i = 0; i < 3000 && !done(); i++)
            Pump();
    }

    private static void Wait(Task task)
    {
        PumpUntil(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    private static T Wait<T>(Task<T> task)
    {
        Wait((Task)task);
        return task.Result;
    }
}
