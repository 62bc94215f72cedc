using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// Interaction logic for ProjectTreePanelView.xaml
/// </summary>
public partial class ProjectTreePanelView : ReactiveUserControl<ProjectTreePanelViewModel>
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectTreePanelView"/> class.
    /// </summary>
    public ProjectTreePanelView()
    {
        this.InitializeComponent();

        // The binding lives only while the view is active. Disposing it through d on deactivation
        // stops the routed host from following a view model's Router after the view leaves.
        this.WhenActivated(d =>
            {
                // domain object -> view element
                this.OneWayBind(this.ViewModel, vm => vm.Router, v => v.routedViewHost.Router)
                    .DisposeWith(d);
            }
        );
    }

    #endregion
}
