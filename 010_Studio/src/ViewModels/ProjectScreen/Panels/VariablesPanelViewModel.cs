using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools;
using VALVINOR.Engine;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The variables visible at the chosen step (the context the script document hands in); renaming
/// one renames the script's variable or parameter of that name and the steps' references to it.
/// </summary>
public class VariablesPanelViewModel : ReactiveObject
{
    public VariablesPanelViewModel(Script script)
    {
        RenameVariableCommand = ReactiveCommand.CreateFromObservable(() =>
        {
            var name = SelectedVariable?.Name;
            if (name is null)
                return Observable.Return(Unit.Default);
            var dialog = new RenameVariableViewModel(name, RenameVariableViewModel.CountReferences(script, name),
                UserVariablesPanelViewModel.TakenNames(script).Concat(Variables.Select(v => v.Name)));
            return ShowVariableRenameDialog.Handle(dialog).Select(ok =>
            {
                if (ok)
                {
                    RenameVariableViewModel.RenameReferences(script, name, dialog.NewEntityName);
                    foreach (var variable in script.Variables.Where(v => v.Name == name))
                        variable.Name = dialog.NewEntityName;
                    foreach (var parameter in script.Params.Where(p => p.Name == name))
                        parameter.Name = dialog.NewEntityName;
                }
                return Unit.Default;
            });
        }, this.WhenAnyValue(vm => vm.SelectedVariable).Select(selected => selected is not null));
    }

    private ReadOnlyObservableCollection<ContextVariable> _variables = Context.Empty;
    private bool _isContextDisabled;
    private ContextVariable? _selectedVariable;

    public ReadOnlyObservableCollection<ContextVariable> Variables
    {
        get => _variables;
        set => this.RaiseAndSetIfChanged(ref _variables, value);
    }

    /// <summary>
    /// True while no context can be shown (a hint takes the grid's place).
    /// </summary>
    public bool IsContextDisabled
    {
        get => _isContextDisabled;
        set => this.RaiseAndSetIfChanged(ref _isContextDisabled, value);
    }

    public ContextVariable? SelectedVariable
    {
        get => _selectedVariable;
        set => this.RaiseAndSetIfChanged(ref _selectedVariable, value);
    }

    public ReactiveCommand<Unit, Unit> RenameVariableCommand { get; }

    public Interaction<RenameVariableViewModel, bool> ShowVariableRenameDialog { get; } = new();
}
