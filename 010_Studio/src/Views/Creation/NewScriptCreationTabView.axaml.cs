/*
 * Binds the controls of a new-script tab to its view model while the view is active. Name,
 * directory, add-to-project choice and template selection bind both ways; read-only, visibility
 * and list items only follow the view model.
 */
using ReactiveUI;
using Avalonia.ReactiveUI;
using Studio.ViewModels.Creation;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Reactive.Disposables;
using System.Reactive;
using System.Diagnostics.CodeAnalysis;

namespace Studio.Views.Creation;

public partial class NewScriptCreationTabView : ReactiveUserControl<NewScriptCreationTabViewModel>
{
    public NewScriptCreationTabView()
    {
        // Must run first, so the named controls used by the bindings below exist.
        InitializeComponent();
        // Every binding is added to d and released on deactivation, so reactivating never stacks
        // duplicate bindings.
        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.ScriptName, v => v.fileNameTextBox.Text)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.ScriptDirectoryPath, v => v.scriptDirectoryPathTextBox.Text)
                .DisposeWith(d);

            // The read-only flag comes from the host view model, not from this tab's own.
            this.OneWayBind(ViewModel, vm => vm.HostViewModel.IsDirectoryPathReadOnly, v => v.scriptDirectoryPathTextBox.IsReadOnly)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.AddScriptToProject, v => v.addScriptToProjectCheckBox.IsChecked)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.CanAddScriptToProject, v => v.addScriptToProjectCheckBox.IsVisible)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ScriptTemplates, v => v.scriptTemplatesListBox.ItemsSource)
                .DisposeWith(d);

            this.Bind(ViewModel, vm => vm.SelectedScriptTemplate, v => v.scriptTemplatesListBox.SelectedItem)
                .DisposeWith(d);

            // The button runs the host's command.
            this.BindCommand(ViewModel, vm => vm.HostViewModel.SelectDirectoryCommand, v => v.selectDirectoryButton)
                .DisposeWith(d);
        });
    }
}
