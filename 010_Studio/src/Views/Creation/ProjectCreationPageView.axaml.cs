/*
 * Shows the project creation page as an Avalonia view. While the view is active, it binds the tab
 * list and selected tab to the view model and wires the create and cancel buttons to its commands.
 * It also answers the view model's directory-exists interaction with a message box. Every binding
 * is added to the activation disposable, so all are torn down when the view deactivates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Creation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MsBox.Avalonia.Enums;

namespace Studio.Views.Creation
{
    public partial class ProjectCreationPageView : ReactiveUserControl<ProjectCreationPageViewModel>
    {
        public ProjectCreationPageView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Tabs, v => v.tabControl.ItemsSource)
                    .DisposeWith(d);
                
                // Two-way, so a tab chosen in the UI updates SelectedTab, and a change to
                // SelectedTab in the view model switches the shown tab.
                this.Bind(ViewModel, vm => vm.SelectedTab, v => v.tabControl.SelectedItem)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.CreateCommand, v => v.createProjectButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.cancelButton)
                    .DisposeWith(d);

                this.BindInteraction(ViewModel, vm => vm.NotifyDirectoryExistsInteraction, HandleNotifyDirectoryExistsInteraction)
                    .DisposeWith(d);
            });
        }

        private async Task HandleNotifyDirectoryExistsInteraction(
            IInteractionContext<string, Unit> context)
        {
            // The interaction input, a directory string, fills the format message; the box has an
            // empty title and only an OK button.
            await MessageBoxes.ShowAsync(
                this.GetWindow(),
                string.Format(Messages.MessageBox_DirectoryExistsFormat, context.Input),
                string.Empty,
                ButtonEnum.Ok,
                Icon.None);

            // Setting the output after the box is awaited completes the interaction, so the view
            // model's handle call resumes only after the user closes the message.
            context.SetOutput(Unit.Default);
        }
    }
}
