/*
 * Wires the new-project tab's controls to its view model while the view is active. Project name,
 * directory path and the selected template sync both ways. The template list and the path box's
 * read-only state flow only from the view model, and the directory button runs the host view
 * model's command.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Creation;
using System.Reactive.Disposables;

namespace Studio.Views.Creation
{
    public partial class NewProjectCreationTabView : ReactiveUserControl<NewProjectCreationTabViewModel>
    {
        public NewProjectCreationTabView()
        {
            InitializeComponent();

            // Each binding is registered with d, so it is disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                this.Bind(ViewModel, vm => vm.ProjectName, v => v.projectNameTextBox.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.DirectoryPath, v => v.projectDirectoryPathTextBox.Text).DisposeWith(d);
                // The read-only state and the directory command come from HostViewModel, not from
                // this tab's own view model.
                this.OneWayBind(ViewModel, vm => vm.HostViewModel.IsDirectoryPathReadOnly, v => v.projectDirectoryPathTextBox.IsReadOnly).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.HostViewModel.SelectDirectoryCommand, v => v.selectDirectoryButton).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ProjectTemplates, v => v.projectTemplatesListBox.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SelectedProjectTemplate, v => v.projectTemplatesListBox.SelectedItem).DisposeWith(d);
            });
        }
    }
}
