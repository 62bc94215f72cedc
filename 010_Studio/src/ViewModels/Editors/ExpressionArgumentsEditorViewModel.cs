using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CodeContractor.Helpers;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The editor of a step's expression arguments (name, type, expression). The rows are copies; accepting writes them
/// into the given arguments (or, with a step value, into a new value of it), cancelling drops them. Import adds the
/// parameters of the script at <see cref="ImportScriptFilePath"/> that are not there yet.
/// </summary>
public class ExpressionArgumentsEditorViewModel : ReactiveObject
{
    private readonly ExpressionArguments _arguments;
    private ArgumentRow? _selectedArgument;

    public ExpressionArgumentsEditorViewModel(ExpressionArguments arguments)
    {
        _arguments = arguments;
        Arguments = new ObservableCollection<ArgumentRow>(arguments.Select(a => new ArgumentRow((ArgumentItem)a.Clone())));

        AddArgument = ReactiveCommand.Create(() =>
        {
            SelectedArgument = new ArgumentRow(new ArgumentItem());
            Arguments.Add(SelectedArgument);
        });
        RemoveArgument = ReactiveCommand.Create(() => { Arguments.Remove(SelectedArgument!); },
            this.WhenAnyValue(vm => vm.SelectedArgument).Select(row => row is not null));
        RemoveAllArguments = ReactiveCommand.Create(Arguments.Clear);
        ImportArguments = ReactiveCommand.Create(Import,
            this.WhenAnyValue(vm => vm.ImportScriptFilePath).Select(path => File.Exists(path)));
        AcceptChangesCommand = ReactiveCommand.Create(Accept);
        CancelChanges = ReactiveCommand.Create(() => { });
    }

    public ObservableCollection<ArgumentRow> Arguments { get; }

    public ArgumentRow? SelectedArgument
    {
        get => _selectedArgument;
        set => this.RaiseAndSetIfChanged(ref _selectedArgument, value);
    }

    public bool AllowEditingCollection { get; init; } = true;

    public StepPropertyValue? StepPropertyValue { get; init; }

    public ScriptDocumentViewModel? ScriptDocument { get; init; }

    public Context? Context { get; init; }

    public string? ImportScriptFilePath { get; init; }

    public ReactiveCommand<Unit, Unit> AddArgument { get; }

    public ReactiveCommand<Unit, Unit> RemoveArgument { get; }

    public ReactiveCommand<Unit, Unit> RemoveAllArguments { get; }

    public ReactiveCommand<Unit, Unit> ImportArguments { get; }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelChanges { get; }

    private void Import()
    {
        var script = new FileSaver(ImportScriptFilePath!).ReadScript(out _);
        foreach (var parameter in script?.Params ?? Enumerable.Empty<Parameter>())
        {
            if (Arguments.All(row => row.Argument.ArgumentName != parameter.Name))
            {
                Arguments.Add(new ArgumentRow(new ArgumentItem
                {
                    ArgumentName = parameter.Name,
                    Type = parameter.Type is null ? null : TypeHelper.GetRepresentation(parameter.Type, true),
                    Description = parameter.Description,
                }));
            }
        }
    }

    private void Accept()
    {
        var arguments = StepPropertyValue is null ? _arguments : new ExpressionArguments();
        arguments.Clear();
        foreach (var row in Arguments)
        {
            arguments.Add(row.Argument);
        }

        if (StepPropertyValue is not null)
        {
            StepPropertyValue.Value = arguments;
        }
    }
}

/// <summary>A row of the arguments grid.</summary>
public record ArgumentRow(ArgumentItem Argument);
