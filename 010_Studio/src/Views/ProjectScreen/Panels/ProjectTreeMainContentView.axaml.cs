/*
 * Connects the project tree panel's controls to its view model while the control is active, and
 * answers the view model's interaction requests with file pickers, message boxes and modal
 * windows. On activation, bindings tie the search box, title, tree items, selection, warning icon,
 * buttons and menu items to view model members. Each registration is added to the activation's
 * disposable, so it ends when the control is deactivated. Each handler opens a UI element owned by
 * the window that hosts this control and hands the user's answer back to the interaction through
 * SetOutput. The handlers call GetWindow, so they expect the control to be attached to a window
 * when they run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using ReactiveUI;
using Studio.Extensions;
using Studio.Helpers;
using Studio.Localization;
using Studio.ViewModels.Master;
using Studio.ViewModels.ProjectScreen.Panels;
using Splat;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;
using Avalonia.ReactiveUI;
using System.IO;
using Studio.Views.ProjectScreen.Tools.DependencyManager;
using System.Threading.Tasks;
using System;
using ObsaNex.Extensions;
using MsBox.Avalonia.Enums;
using Studio.Views.Master;


namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// Interaction logic for ProjectTreeMainContentView.axaml
/// </summary>
public partial class ProjectTreeMainContentView : ReactiveUserControl<ProjectTreeMainContentViewModel>
{

    public ProjectTreeMainContentView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // This is a two-way binding: typing in the search box updates FilteredText, and a
            // change to FilteredText made by the view model updates the box.
            this.Bind(ViewModel, vm => vm.FilteredText, v => v.projectSearchTextBox.Text).DisposeWith(d);

            this.OneWayBind(ViewModel,
                vm => vm.ProjectTree.Name,
                v => v.projectTreeTitle.Text)
                .DisposeWith(d);

            // ItemsSource is assigned in a subscription rather than bound. The tree gets the new
            // collection whenever ViewModel, ProjectTree or Children changes, and WhenAnyValue
            // emits the current value first, which fills the tree at activation.
            this.WhenAnyValue(v => v.ViewModel!.ProjectTree.Children)
                .Subscribe(items => projectTreeView.ItemsSource = items)
                .DisposeWith(d);

            // Selection flows only from the tree to the view model, so setting SelectedItem in the
            // view model does not move the tree's selection through this binding.
            this.WhenAnyValue(v => v.projectTreeView.SelectedItem)
                .BindTo(ViewModel, vm => vm.SelectedItem)
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                vm => vm.ShowExlamenationIcon,
                v => v.DependencyExclamenationIcon.IsVisible)
                .DisposeWith(d);

            // Buttons and context menu items share commands, so AddFiles, UploadProjectToMaster
            // and EditProjectProperties each drive two controls. Each control's enabled state
            // follows its command's CanExecute.
            this.BindCommand(ViewModel,
                    vm => vm.AddFiles,
                    v => v.addFilesButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.UploadProjectToMaster,
                    v => v.uploadProjectToMasterButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.EditProjectProperties,
                    v => v.editProjectPropertiesButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.AddFiles,
                    v => v.addFilesMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.UploadProjectToMaster,
                    v => v.uploadProjectToMasterMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.EditProjectProperties,
                    v => v.editProjectPropertiesMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.CreateUserTemplate,
                    v => v.createUserTemplateMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.OpenFile,
                    v => v.openFileMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.RemoveFile,
                    v => v.removeFileMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.SetAsMain,
                    v => v.setMainFileMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.RenameFile,
                    v => v.renameFileMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.ShowNugetManagerWindow,
                    v => v.ShowNugetManagerButton)
                .DisposeWith(d);

            // ShowDependencyManagerWindow is bound to the control named
            // ShowNugetMasterManagerButton.
            this.BindCommand(ViewModel,
                    vm => vm.ShowDependencyManagerWindow,
                    v => v.ShowNugetMasterManagerButton)
                .DisposeWith(d);

            // When the view model calls Handle on one of these interactions, the matching handler
            // below runs, and the value it passes to SetOutput becomes the result the view model
            // awaits.
            this.BindInteraction(ViewModel, vm => vm.ShowOpenFileDialog, ShowOpenFileDialogHandler).DisposeWith(d);

            //!SETUP DIALOGS
            this.BindInteraction(ViewModel, vm => vm.FileNotInCurrentDirectoryError, FileNotInCurrentDirectoryErrorHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowProjectSetupDialog, ShowProjectSetupDialogHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowCreateUserTemplateDialog, ShowCreateUserTemplateDialogHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowNugetManager, ShowNugetManagerHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowDependencyManager, ShowDependencyManagerHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowSaveChangeDialog, ShowSaveChangeDialogHandler).DisposeWith(d);
        });
    }

    /// <summary>
    /// Returns null when the picker closes with nothing chosen. Otherwise it returns an array of
    /// local paths, which can be empty if every chosen file was filtered out or has no local path.
    /// </summary>
    private async Task ShowOpenFileDialogHandler(IInteractionContext<Unit, IEnumerable<string>?> interaction)
    {
        var topLevel = this.GetWindow();
        var storageProvider = topLevel!.StorageProvider;

        // When the view model supplies a Catalog path, the picker starts in that folder. If the
        // folder cannot be resolved, SuggestedStartLocation stays null and the picker chooses its
        // own start.
        var catalog = ViewModel?.Catalog;
        var options = new FilePickerOpenOptions()
        {
            SuggestedStartLocation = catalog != null ? await storageProvider.TryGetFolderFromPathAsync(catalog) : null,
            AllowMultiple = true
        };

        var result = await storageProvider.OpenFilePickerAsync(options);

        if (result.Count == 0)
        {
            interaction.SetOutput(null);
            return;
        }

        var outputPaths = new List<string>(result.Count);

        for (var i = 0; i < result.Count; i++)
        {
            var file = result[i];

            // Files with the FileExtensions.Evdador extension are left out of the result. The
            // extension compare ignores case.
            if (string.Equals(Path.GetExtension(file.Name), FileExtensions.Evdador, System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // TryGetLocalPath yields null for items that are not on the local file system, and
            // those items are dropped without notice.
            var path = file.TryGetLocalPath();
            if (path != null)
            {
                outputPaths.Add(path);
            }
        }

        interaction.SetOutput(outputPaths.ToArray());
    }

    /// <summary>
    /// The output is set only after the error box closes, so the view model resumes only once the
    /// user has dismissed it.
    /// </summary>
    private async Task FileNotInCurrentDirectoryErrorHandler(IInteractionContext<Unit, Unit> interaction)
    {
        await MessageBoxes.ShowErrorAsync(
            this.GetWindow(),
            Messages.MessageBox_ProjectTree_FilesNotInDirectory_Message,
            Messages.MessageBox_ProjectTree_FilesNotInDirectory_Title
        );

        interaction.SetOutput(Unit.Default);
    }

    /// <summary>
    /// The setup view model arrives as the interaction input, and the dialog's bool result is
    /// passed back unchanged.
    /// </summary>
    private async Task ShowProjectSetupDialogHandler(IInteractionContext<MasterProjectSetupViewModel, bool> interaction)
    {
        var dialog = new MasterProjectSetupView()
        {
            ViewModel = interaction.Input
        };

        var owner = this.GetWindow();
        var result = await dialog.ShowDialog<bool>(owner);
        interaction.SetOutput(result);
    }

    private async Task ShowCreateUserTemplateDialogHandler(IInteractionContext<CreateUserTemplateViewModelBase, bool> interaction)
    {
        // An input of type CreateUserTemplateViewModelNew opens CreateUserTemplateNew. Any other
        // input must be a CreateUserTemplateViewModel, because it is cast directly for
        // CreateUserTemplateView.
        Window dialog = interaction.Input is CreateUserTemplateViewModelNew newer
            ? new Tools.CreateUserTemplateNew { ViewModel = newer }
            : new Tools.CreateUserTemplateView { ViewModel = (CreateUserTemplateViewModel)interaction.Input };
        interaction.SetOutput(await dialog.ShowDialog<bool>(this.GetWindow()!));
    }

    /// <summary>
    /// Returns an observable that runs the work on the main thread scheduler when subscribed. The
    /// NugetManagerViewModel is taken from the Splat locator. If none is registered, no window
    /// opens, but Unit is still set so the view model's Handle completes.
    /// </summary>
    private IObservable<Unit> ShowNugetManagerHandler(IInteractionContext<ProjectTreeViewModel, Unit> context)
    {
        return Observable.StartAsync(async () =>
        {
            var viewModel = Locator.Current.GetService<NugetManagerViewModel>();

            if (viewModel is not null)
            {
                // The project held by the input tree view model is handed to the manager before
                // its window is shown, so the window opens already pointed at this project.
                viewModel.SetRobotizationProject(context.Input.Project);

                var dialog = new NugetManagerView()
                {
                    ViewModel = viewModel
                };

                await dialog.ShowDialog(this.GetWindow());
            }

            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Follows the same flow as the NuGet handler, using DependencyManagerViewModel and
    /// DependencyManagerView. Output is set even when the locator returns no view model.
    /// </summary>
    private IObservable<Unit> ShowDependencyManagerHandler(IInteractionContext<ProjectTreeViewModel, Unit> context)
    {
        return Observable.StartAsync(async () =>
        {
            var viewModel = Locator.Current.GetService<DependencyManagerViewModel>();

            if (viewModel is not null)
            {
                viewModel.SetRobotizationProject(context.Input.Project);

                var dialog = new DependencyManagerView
                {
                    ViewModel = viewModel
                };

                await dialog.ShowDialog(this.GetWindow());
            }

            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// FromAsync shows the message box on the main thread scheduler each time the returned
    /// observable is subscribed. The nullable bool lets the view model tell the three answers
    /// apart.
    /// </summary>
    private IObservable<Unit> ShowSaveChangeDialogHandler(IInteractionContext<Unit, bool?> interaction)
    {
        return Observable.FromAsync(async () =>
        {
            var result = await MessageBoxes.ShowAsync(
            this.GetWindow(),
            Messages.MessageBox_SaveChanges_ScriptAndProject,
            UIElements.MessageBoxes_ConfirmAction,
            ButtonEnum.YesNoCancel);

            // Yes maps to true, No to false and Cancel to null. Any other result, such as closing
            // the box, maps to null as well.
            interaction.SetOutput(result switch
            {
                ButtonResult.Yes => true,
                ButtonResult.No => false,
                ButtonResult.Cancel => null,
                _ => null,
            });
        }, RxApp.MainThreadScheduler);
    }
}
