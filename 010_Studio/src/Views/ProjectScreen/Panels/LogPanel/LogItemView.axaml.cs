/*
 * Displays one log entry's message and opens a message box showing that message when the entry is
 * double-tapped; both the binding and the tap subscription exist only while the view is activated.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using MsBox.Avalonia;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels.LogPanel;

public partial class LogItemView : ReactiveUserControl<LogItemViewModel>
{
    public LogItemView()
    {
        InitializeComponent();

        // Disposing on deactivation keeps repeated activations from stacking extra double-tap
        // handlers.
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel,
                  vm => vm.Message,
                  v => v.LogMessageTextBlock.Text)
                .DisposeWith(disposables);

            this.GetObservable(DoubleTappedEvent).Subscribe(_ =>
            {
                MessageBoxes.ShowAsync(this.GetWindow()!, ViewModel.Message);
            })
            .DisposeWith(disposables);
        });
    }
}
