using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using System.Xml;
using DynamicData;
using DynamicData.Binding;
using Microsoft.CodeAnalysis.CSharp;
using ReactiveUI;
using Studio.Interactions;
using Studio.Project.Helpers;
using Studio.ViewModels.ProjectScreen.Tools;
using UI.Assistive;
using VALVINOR.Core;
using VALVINOR.Logic;
using VALVINOR.Logic.Params;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The variables of a script: add, delete, copy and paste (the clipboard carries them as the
/// script file writes them), rename with the references of the steps, and the name checks.
/// </summary>
public class UserVariablesPanelViewModel : ReactiveObject
{
    private readonly Script _script;

    public UserVariablesPanelViewModel(Script script, Action? changed = null)
    {
        _script = script;
        UserVariables = script.Variables;
        AddVariableCommand = ReactiveCommand.Create(() =>
            UserVariables.Add(new Variable { Name = UniqueName(_script, "variable") }));
        DeleteVariableCommand = ReactiveCommand.Create(() =>
        {
            foreach (var variable in SelectedVariables.ToList())
                UserVariables.Remove(variable);
            SelectedVariables.Clear();
        });
        CopyVariablesCommand = ReactiveCommand.CreateFromObservable(() =>
            SystemInteractions.SetClipboardData.Handle((DataFormats.ScriptVariables, Serialize(SelectedVariables.ToList()))));
        PasteVariablesCommand = ReactiveCommand.CreateFromObservable(() =>
            SystemInteractions.GetClipboardData.Handle(DataFormats.ScriptVariables).Select(data =>
            {
                foreach (var variable in Deserialize<Variable>(data as string))
                {
                    variable.Name = UniqueName(_script, variable.Name);
                    UserVariables.Add(variable);
                }
                return Unit.Default;
            }));
        RenameVariableCommand = ReactiveCommand.CreateFromObservable(() =>
        {
            var variable = SelectedVariables.FirstOrDefault();
            if (variable is null)
                return Observable.Return(Unit.Default);
            var dialog = new RenameVariableViewModel(variable.Name,
                RenameVariableViewModel.CountReferences(_script, variable.Name), TakenNames(_script));
            return ShowVariableRenameDialogInteraction.Handle(dialog).Select(ok =>
            {
                if (ok)
                {
                    RenameVariableViewModel.RenameReferences(_script, variable.Name, dialog.NewEntityName);
                    variable.Name = dialog.NewEntityName;
                }
                return Unit.Default;
            });
        });
        // Every change of the list or of a variable checks the names and values again and marks the script changed.
        UserVariables.ToObservableChangeSet()
            .AutoRefreshOnObservable(v => v.WhenAnyPropertyChanged(nameof(v.Name), nameof(v.Type), nameof(v.DefaultValueExpression), nameof(v.Description)))
            .Do(_ => { AddTypes(_script); CheckNames(_script); })
            .Skip(1)
            .Subscribe(_ => changed?.Invoke());
    }

    /// <summary>
    /// The types of the script's variables and parameters join the type cells' list, so that a cell shows the
    /// type of a variable read from the file or pasted in (its combo box writes back what it selects).
    /// </summary>
    internal static void AddTypes(Script script)
    {
        foreach (var type in script.Variables.Select(v => v.Type).Concat(script.Params.Select(p => p.Type)))
        {
            if (type != null && TypesManager.FindType(type) == null)
                TypesManager.AddUserType(type);
        }
    }

    /// <summary>
    /// Every type the type browser offers: the public types of the loaded assemblies.
    /// </summary>
    public static IEnumerable<Type> AllTypes => AppDomain.CurrentDomain.GetAssemblies()
        .Where(assembly => !assembly.IsDynamic)
        .SelectMany(assembly =>
        {
            try { return assembly.GetExportedTypes(); }
            catch (Exception) { return []; }
        })
        .Where(type => !type.IsNested || type.IsNestedPublic)
        .OrderBy(type => type.FullName)
        .ToList();

    public ObservableCollection<Variable> UserVariables { get; }

    public ObservableCollection<Variable> SelectedVariables { get; } = new();

    public ReactiveCommand<Unit, Unit> AddVariableCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteVariableCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyVariablesCommand { get; }
    public ReactiveCommand<Unit, Unit> PasteVariablesCommand { get; }
    public ReactiveCommand<Unit, Unit> RenameVariableCommand { get; }

    public Interaction<RenameVariableViewModel, bool> ShowVariableRenameDialogInteraction { get; } = new();

    internal static IEnumerable<string> TakenNames(Script script) =>
        script.Variables.Select(v => v.Name).Concat(script.Params.Select(p => p.Name));

    /// <summary>
    /// The name itself while no variable or parameter holds it, else the name with the first free
    /// number after it.
    /// </summary>
    internal static string UniqueName(Script script, string name)
    {
        var taken = TakenNames(script).ToHashSet();
        if (!taken.Contains(name))
            return name;
        var number = 1;
        while (taken.Contains(name + number))
            number++;
        return name + number;
    }

    /// <summary>
    /// A name must be a C# identifier and unique among the script's variables and parameters; a
    /// default value must parse as a C# expression.
    /// </summary>
    internal static void CheckNames(Script script)
    {
        var names = TakenNames(script).ToList();
        IReadOnlyList<string> Errors(string name) =>
            !RenameVariableViewModel.IsIdentifier(name) ? [Localization.Messages.VariableName_NotIdentifier]
            : names.Count(n => n == name) > 1 ? [Localization.UIElements.RenameVariable_NameNotUnique]
            : [];
        IReadOnlyList<string> ValueErrors(string? expression) => string.IsNullOrWhiteSpace(expression) ? []
            : SyntaxFactory.ParseExpression(expression).GetDiagnostics().Select(d => d.GetMessage()).ToList();
        var values = script.Variables.Select(v => ((CheckedScriptValue)v, v.Name, v.DefaultValueExpression))
            .Concat(script.Params.Select(p => ((CheckedScriptValue)p, p.Name, p.DefaultValueExpression)));
        foreach (var (value, name, expression) in values)
        {
            value.NameErrors = Errors(name);
            value.DefaultValueErrors = ValueErrors(expression);
        }
    }

    internal static string Serialize<T>(List<T> items)
    {
        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text))
            new DataContractSerializer(typeof(List<T>)).WriteObject(writer, items);
        return text.ToString();
    }

    internal static List<T> Deserialize<T>(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return [];
        using var reader = XmlReader.Create(new StringReader(text));
        return (List<T>)new DataContractSerializer(typeof(List<T>)).ReadObject(reader)!;
    }
}
