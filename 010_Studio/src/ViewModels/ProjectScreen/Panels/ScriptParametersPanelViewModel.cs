using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Studio.Interactions;
using Studio.Project.Helpers;
using Studio.ViewModels.ProjectScreen.Tools;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The parameters of a script, handled as the variables panel handles variables.
/// </summary>
public class ScriptParametersPanelViewModel : ReactiveObject
{
    private readonly Script _script;

    public ScriptParametersPanelViewModel(Script script, Action? changed = null)
    {
        _script = script;
        ScriptParameters = script.Params;
        AddNewParameterCommand = ReactiveCommand.Create(() =>
            ScriptParameters.Add(new Parameter { Name = UserVariablesPanelViewModel.UniqueName(_script, "parameter") }));
        RemoveParameterCommand = ReactiveCommand.Create(() =>
        {
            foreach (var parameter in SelectedParameters.ToList())
                ScriptParameters.Remove(parameter);
            SelectedParameters.Clear();
        });
        RemoveSelectedParameters = RemoveParameterCommand;
        CopyParametersCommand = ReactiveCommand.CreateFromObservable(() =>
            SystemInteractions.SetClipboardData.Handle((DataFormats.ScriptParameters,
                UserVariablesPanelViewModel.Serialize(SelectedParameters.ToList()))));
        PasteParametersCommand = ReactiveCommand.CreateFromObservable(() =>
            SystemInteractions.GetClipboardData.Handle(DataFormats.ScriptParameters).Select(data =>
            {
                foreach (var parameter in UserVariablesPanelViewModel.Deserialize<Parameter>(data as string))
                {
                    parameter.Name = UserVariablesPanelViewModel.UniqueName(_script, parameter.Name);
                    ScriptParameters.Add(parameter);
                }
                return Unit.Default;
            }));
        RenameParameterCommand = ReactiveCommand.CreateFromObservable(() =>
        {
            var parameter = SelectedParameters.FirstOrDefault();
            if (parameter is null)
                return Observable.Return(Unit.Default);
            var dialog = new RenameVariableViewModel(parameter.Name,
                RenameVariableViewModel.CountReferences(_script, parameter.Name), UserVariablesPanelViewModel.TakenNames(_script));
            return ShowParameterRenameDialog.Handle(dialog).Select(ok =>
            {
                if (ok)
                {
                    RenameVariableViewModel.RenameReferences(_script, parameter.Name, dialog.NewEntityName);
                    parameter.Name = dialog.NewEntityName;
                }
                return Unit.Default;
            });
        });
        // Every change of the list or of a name checks the names again.
        ScriptParameters.ToObservableChangeSet()
            .AutoRefreshOnObservable(p => p.WhenAnyPropertyChanged(nameof(p.Name), nameof(p.Type), nameof(p.DefaultValueExpression), nameof(p.Description)))
            .Do(_ => { UserVariablesPanelViewModel.AddTypes(_script); UserVariablesPanelViewModel.CheckNames(_script); })
            .Skip(1)
            .Subscribe(_ => changed?.Invoke());
    }

    public static IEnumerable<Type> AllTypes => UserVariablesPanelViewModel.AllTypes;

    public ObservableCollection<Parameter> ScriptParameters { get; }

    public ObservableCollection<Parameter> SelectedParameters { get; } = new();

    public ReactiveCommand<Unit, Unit> AddNewParameterCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveParameterCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveSelectedParameters { get; }
    public ReactiveCommand<Unit, Unit> CopyParametersCommand { get; }
    public ReactiveCommand<Unit, Unit> PasteParametersCommand { get; }
    public ReactiveCommand<Unit, Unit> RenameParameterCommand { get; }

    public Interaction<RenameVariableViewModel, bool> ShowParameterRenameDialog { get; } = new();
}
