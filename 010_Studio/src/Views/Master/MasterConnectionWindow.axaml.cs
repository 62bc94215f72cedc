/*
 * Shows a connect panel in a routed view inside a dialog, recentres the window over its owner
 * whenever its size changes, and shows a busy indicator while the current panel's Connect command
 * runs; the resize and busy subscriptions end on deactivation.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.Master;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.Master;

public partial class MasterConnectionWindow : ReactiveWindow<MasterConnectionHostViewModel>
{
    public MasterConnectionWindow()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // A new router is made on each activation, and NavigateAndReset leaves the connect
            // panel as the only navigation entry.
            RoutedViewHost.Router = new();
            RoutedViewHost.Router.NavigateAndReset.Execute(new MasterConnectPanelViewModel(ViewModel!, Studio.MasterServer.UserConnection.Instance)).Select(_ => Unit.Default).Subscribe();
            DisposableMixins.DisposeWith(Observable.FromEventPattern<SizeChangedEventArgs>(handler => SizeChanged += handler, handler => SizeChanged -= handler).Subscribe(_ =>
            {
                // Without an owner there is nothing to centre on, so the position stays as it is.
                if (Owner == null)
                    return;

                var appPoint = Owner.PointToScreen(new(0, 0));
                // For example, an owner at screen X 100 with width 800 and a window 400 wide gives
                // 100 + 400 - 200 = 300.
                var x = appPoint.X + Owner.Bounds.Width / 2 - Bounds.Width / 2;
                var y = appPoint.Y + Owner.Bounds.Height / 2 - Bounds.Height / 2;
                Position = new((int)x, (int)y);
            }), d);
            // Switch follows IsExecuting of whichever connect panel is current and drops the
            // previous one's stream.
            DisposableMixins.DisposeWith(this.WhenAnyObservable(v => v.RoutedViewHost.Router.CurrentViewModel).WhereNotNull().Replay(1).RefCount().OfType<MasterConnectPanelViewModel>().Replay(1).RefCount().Select(x => x.Connect.IsExecuting).Switch().Replay(1).RefCount().BindTo(this, v => v.busyIndicator.IsBusy), d);
        });
    }
}
