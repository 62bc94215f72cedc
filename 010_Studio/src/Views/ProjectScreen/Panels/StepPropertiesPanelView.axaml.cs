/*
 * Sets up the step properties panel when it activates. It mirrors the view model's disabled flag
 * onto the toggleable host and passes the current step to the inner view host. It also resets the
 * scroll position whenever a step arrives.
 */
using Avalonia;
using Avalonia.ReactiveUI;
using VALVINOR.Logic;
using Studio.ViewModels.ProjectScreen.Panels;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels;

public partial class StepPropertiesPanelView : ReactiveUserControl<StepPropertiesPanelViewModel>
{
    public StepPropertiesPanelView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.IsContextDisabled, v => v.toggleableViewHostContent.IsSecondaryContentActive).DisposeWith(d);            
            this.OneWayBind(ViewModel, vm => vm.Step, v => v.StepViewHost.ViewModel).DisposeWith(d);
            // Each non-null step, including one that replaces another, scrolls the properties back
            // to the top.
            this.WhenAnyValue(v => v.ViewModel.Step)
                .WhereNotNull()
                .Select(_ => Vector.Zero)
                .BindTo(this, v => v.PropertiesScrollViewer.Offset)
                .DisposeWith(d);
        });
    }
}
