/*
 * Wires the parameter editor's controls to its view model each time the view is activated: add,
 * remove-selected and remove-all commands, a data grid of parameters with shared selection, a
 * duplicate-key error label, and a save button. Every binding is registered with the activation
 * disposable, so all are torn down on deactivation and rebuilt on the next activation. When the
 * view model raises its close interaction, the view closes its window on the main thread and
 * answers the interaction.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.Editors;

[ViewContract("FormFieldQueueView")]
public partial class FormFieldQueueView
    : ReactiveUserControl<FormFieldQueueViewModel>
{
    public FormFieldQueueView()
    {
        // Must run before the activation block so the named controls used by the bindings exist.
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.BindCommand(
                    ViewModel,
                    static vm => vm.AddParameterCommand,
                    static v => v.addParameterButton)
                .DisposeWith(d);

            this.BindCommand(
                    ViewModel,
                    static vm => vm.RemoveAllParametersCommand,
                    static v => v.removeAllParametersButton)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.Parameters,
                    static v => v.parametersDataGrid.ItemsSource)
                .DisposeWith(d);

            // Two-way, so picking a row updates SelectedParameter and changing it in the view
            // model selects that row.
            this.Bind(
                    ViewModel,
                    vm => vm.SelectedParameter,
                    static v => v.parametersDataGrid.SelectedItem)
                .DisposeWith(d);

            this.BindCommand(
                    ViewModel,
                    static vm => vm.RemoveSelectedParameterCommand,
                    static v => v.removeParameterMenuItem)
                .DisposeWith(d);

            // Watching both the collection and its Count refreshes the text when the collection is
            // replaced or its items change; Distinct lists each key once, so keys a, a, b give ":
            // a, b".
            this.WhenAnyValue(
                    static v => v.ViewModel.DuplicatedKeys,
                    static v => v.ViewModel.DuplicatedKeys.Count,
                    static (duplicatedKeys, _) => Localization.UIElements.FormFieldQueueView_DuplicatedKeys_Error + ": "
                    + string.Join(
                        ", ",
                        duplicatedKeys.Distinct()))
                .BindTo(this, static v => v.duplicateErrorLabel.Content)
                .DisposeWith(d);

            // The label shows exactly when duplicate keys exist, so it follows the duplicate count
            // rather than CanExecute.
            this.WhenAnyValue(static v => v.ViewModel.DuplicatedKeys.Count)
                .Select(static count => count > 0)
                .BindTo(this, static v => v.duplicateErrorLabel.IsVisible)
                .DisposeWith(d);

            // WhenAnyObservable follows CanExecute of whichever command the view model currently
            // holds.
            this.WhenAnyObservable(static v => v.ViewModel.AcceptChangesCommand.CanExecute)
                .BindTo(this, static v => v.saveAndTranformButton.IsEnabled)
                .DisposeWith(d);

            this.BindCommand(
                    ViewModel,
                    static vm => vm.AcceptChangesCommand,
                    static v => v.saveAndTranformButton)
                .DisposeWith(d);

            // Observable.Start on the main thread scheduler closes the window on the UI thread,
            // then SetOutput gives the caller its Unit result.
            this.BindInteraction(
                    ViewModel,
                    static vm => vm.CloseViewInteraction,
                    interaction => Observable.Start(
                        () =>
                        {
                            this.GetWindow().Close();

                            interaction.SetOutput(Unit.Default);
                        },
                        RxApp.MainThreadScheduler))
                .DisposeWith(d);
        }); // WhenActivated
    }
}
