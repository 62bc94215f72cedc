/*
 * A row that deletes a user variable: on activation it finds the enclosing UserVariablesPanelView
 * and forwards each RemoveButton click to that panel's view model DeleteVariableCommand. The
 * subscription is tied to the activation scope, so it ends when the row is deactivated.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using VALVINOR.Logic.Params;
using ReactiveUI;
using Studio.Localization;
using Studio.Views.ProjectScreen.Panels;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels;

[ReactiveUI.ViewContract("UserVariablesRemoveView")]
public partial class UserVariablesRemoveView : ReactiveUserControl<Variable>
{
    public UserVariablesRemoveView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // The ancestor is looked up on activation because the row must already be attached to
            // the visual tree to find its panel.
            var userVariablesView = this.FindAncestorOfType<UserVariablesPanelView>();
            
            // Marking the click handled stops it from routing on to parent controls. The command
            // receives Unit.Default, not this row's Variable.
            RemoveButton.GetObservable(Button.ClickEvent)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .WhereNotNull()
                .InvokeCommand(userVariablesView, v => v.ViewModel!.DeleteVariableCommand)
                .DisposeWith(d);
        });
    }
}
