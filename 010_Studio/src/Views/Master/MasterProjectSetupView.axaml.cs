/*
 * Window that hosts routed setup pages and wires its view model when activated: the router drives
 * the embedded view host, two buttons run the create and select commands, and Escape closes the
 * window with a false result.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Master;

namespace Studio.Views.Master;

public partial class MasterProjectSetupView : ReactiveWindow<MasterProjectSetupViewModel>
{
    public MasterProjectSetupView()
    {
        InitializeComponent();

        // Each binding and subscription is tied to this activation, so it is released when the
        // window deactivates.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Router, v => v.RoutedViewHost.Router)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CreateProject, v => v.createProjectButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.SelectProject, v => v.selectProjectButton)
                .DisposeWith(d);

            // Close window with escape key
            this.GetObservable(KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
                .Where(args => args.Key == Key.Escape)
                .Subscribe(_ => { Close(false); })
                .DisposeWith(d);
        });
    }
}
