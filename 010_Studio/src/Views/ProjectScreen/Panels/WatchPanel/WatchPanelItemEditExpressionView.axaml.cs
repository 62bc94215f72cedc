/*
 * The editing cell for a watch expression binds the text box to Expression in both directions, but
 * writes edits back only when the box loses focus. Pressing Enter moves focus away, which fires
 * LostFocus and commits the text.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using Studio.ViewModels.ProjectScreen.Panels;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels.WatchPanel;

[ReactiveUI.ViewContract("EditCellView")]
public partial class WatchPanelItemEditExpressionView : ReactiveUserControl<WatchPanelItemViewModel>
{
    public WatchPanelItemEditExpressionView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // LostFocus is wrapped as an observable so that it can act as the signal for updating
            // the view model.
            var onLostFocus = Observable.FromEventPattern<Avalonia.Interactivity.RoutedEventArgs>(
                handler => expressionTextBox.LostFocus += handler,
                handler => expressionTextBox.LostFocus -= handler);
            
            // The fourth argument makes view-to-model updates wait for LostFocus rather than
            // firing on each keystroke.
            this.Bind(ViewModel, vm => vm.Expression, v => v.expressionTextBox.Text, onLostFocus)
                .DisposeWith(d);
            
            expressionTextBox.GetObservable(InputElement.KeyDownEvent)
                .Where(x => x.Key == Key.Enter)
                .Subscribe(e =>
                {
                    // Focusing the top-level window takes focus off the text box, which raises
                    // LostFocus and commits the expression.
                    var topLevel = TopLevel.GetTopLevel(this);
                    topLevel?.Focus(NavigationMethod.Tab);
                })
                .DisposeWith(d);
        });
    }
}
