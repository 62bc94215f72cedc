/*
 * Shows one folder row of the project tree, binding only the view model's Title to titleTextBlock
 * while active and disposing that binding on deactivation.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

public partial class ProjectTreeFolderView : ReactiveUserControl<ProjectTreeFolderViewModel>
{
    public ProjectTreeFolderView()
    {
        this.InitializeComponent();

        this.WhenActivated(
            d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, v => v.titleTextBlock.Text)
                    .DisposeWith(d);
            });
    }
}
