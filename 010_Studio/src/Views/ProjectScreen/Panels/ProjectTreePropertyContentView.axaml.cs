/*
 * Shows a project's directory, name and version in text boxes and wires confirm and cancel buttons
 * to the view model's commands. All bindings are made only while the view is active and are
 * released when it deactivates. Only the name flows back into the view model.
 */
using System.Reactive;
using System.Reactive.Disposables;
using VALVINOR.Extensions;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// Interaction logic for ProjectTreePropertyContentView.xaml
/// </summary>
public partial class ProjectTreePropertyContentView : ReactiveUserControl<ProjectTreePropertyContentViewModel>
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectTreePropertyContentView"/> class.
    /// </summary>
    public ProjectTreePropertyContentView()
    {
        // Must run before the bindings, because the named text boxes and buttons they target are
        // created here.
        this.InitializeComponent();

        this.WhenActivated(d =>
            {
                this.OneWayBind(this.ViewModel, vm => vm.ProjectDirectory, v => v.projectDirectoryTextBox.Text)
                    .DisposeWith(d);

                // Two-way binding: the name goes to the text box unchanged, but typed text passes
                // through ReplaceInvalidFileNameChars before it reaches ProjectName.
                this.Bind(this.ViewModel, vm => vm.ProjectName, v => v.projectNameTextBox.Text, name => name,
                        text => text.ReplaceInvalidFileNameChars())
                    .DisposeWith(d);

                // One-way, so edits in this box never reach ProjectVersion.
                this.OneWayBind(this.ViewModel, vm => vm.ProjectVersion, v => v.projectVersionTextBox.Text)
                    .DisposeWith(d);

                // Clicking the button runs Confirm, and the button's enabled state follows the
                // command's ability to execute.
                this.BindCommand(this.ViewModel, vm => vm.Confirm, v => v.confirmButton)
                    .DisposeWith(d);

                this.BindCommand(this.ViewModel, vm => vm.Cancel, v => v.cancelButton)
                    .DisposeWith(d);
            }
        );
    }

    #endregion
}
