/*
 * Wires the intro page's two buttons to the view model's navigation commands, keeping the bindings
 * only while the view is active.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

public partial class CreationIntroPageView : ReactiveUserControl<CreationIntroPageViewModel> {
    public CreationIntroPageView() {
        InitializeComponent();
        // DisposeWith ties each binding to this activation, so it is released on deactivation and
        // recreated on the next activation.
        this.WhenActivated(d => {
            this.BindCommand(ViewModel, vm => vm.NavigateToProjectPageCommand, v => v.createProjectButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateToScriptPageCommand, v => v.createScriptButton).DisposeWith(d);
        });
    }
}
