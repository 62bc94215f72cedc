using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using CodeContractor;
using CodeContractor.Helpers;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using VALVINOR.Engine;
using VALVINOR.Enums;
using VALVINOR.Logic;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The code editor of one step value. An expression goes into the value's Expression; a property
/// marked as a code editor may instead hold C# statements, kept as its Value. Accepting checks the
/// text with the compiler: the errors go into the value's Errors (the property views show them) and
/// are shown in a message.
/// </summary>
public class ExpressionPropertyEditorViewModel : ReactiveObject, IRoutableViewModel
{
    private string _expression;
    private bool _isEditingCode;

    public ExpressionPropertyEditorViewModel(IScreen hostScreen, StepPropertyValue stepPropertyValue, AbstractStep? step,
        ScriptDocumentViewModel? scriptDocument, Context? scriptContext)
    {
        HostScreen = hostScreen;
        StepPropertyValue = stepPropertyValue;
        Step = step;
        ScriptDocument = scriptDocument;
        ScriptContext = scriptContext;
        CanSwitchToCodeEditor = stepPropertyValue.Property.IsCodeEditor;
        _isEditingCode = CanSwitchToCodeEditor && stepPropertyValue is { Value: string, DataType: StepPropertyValueDataType.Value };
        _expression = (_isEditingCode ? stepPropertyValue.Value as string : stepPropertyValue.Expression) ?? string.Empty;

        this.WhenAnyValue(vm => vm.IsEditingCode)
            .Skip(1)
            .SelectMany(code => code ? ShowCodeEditorMessage.Handle(Unit.Default) : ShowExpressionEditorMessage.Handle(Unit.Default))
            .Subscribe();

        AcceptChangesCommand = ReactiveCommand.CreateFromObservable(Accept);
    }

    public string UrlPathSegment => nameof(ExpressionPropertyEditorViewModel);

    public IScreen HostScreen { get; }

    public StepPropertyValue StepPropertyValue { get; }

    public AbstractStep? Step { get; }

    public ScriptDocumentViewModel? ScriptDocument { get; }

    public Context? ScriptContext { get; }

    public bool CanSwitchToCodeEditor { get; }

    public bool IsEditingCode
    {
        get => _isEditingCode;
        set => this.RaiseAndSetIfChanged(ref _isEditingCode, value);
    }

    public string Expression
    {
        get => _expression;
        set => this.RaiseAndSetIfChanged(ref _expression, value ?? string.Empty);
    }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    public Interaction<Unit, Unit> ShowCodeEditorMessage { get; } = new();

    public Interaction<Unit, Unit> ShowExpressionEditorMessage { get; } = new();

    public Interaction<string, Unit> ShowXPathParseError { get; } = new();

    private IObservable<Unit> Accept()
    {
        var text = Expression.Trim();
        if (IsEditingCode)
        {
            StepPropertyValue.Expression = null;
            StepPropertyValue.Value = text.Length == 0 ? null : text;
        }
        else
        {
            StepPropertyValue.Expression = text.Length == 0 ? null : text;
        }

        StepPropertyValue.Errors.Clear();
        if (text.Length == 0)
        {
            return Observable.Return(Unit.Default);
        }

        var errors = Check(text, IsEditingCode, ScriptContext, ScriptDocument?.Script);
        foreach (var error in errors)
        {
            StepPropertyValue.Errors.Add(error);
        }

        return errors.Count == 0
            ? Observable.Return(Unit.Default)
            : Interactions.MessageInteractions.Information.Handle(StepPropertyValue.ErrorString);
    }

    /// <summary>
    /// Compiles the text as the engine runs it (the default and the script's namespaces, a paused run's
    /// variables and the script's parameters and variables with their types as fields) without running
    /// it, and gives the compiler's errors, their lines counted from the text's first line.
    /// </summary>
    internal static IReadOnlyList<string> Check(string text, bool isCode, Context? context, Script? script)
    {
        var code = new StringBuilder();
        foreach (var ns in Coder.DefaultNamespaces.Concat(script?.Namespaces ?? []).Distinct())
        {
            code.AppendLine($"using {ns};");
        }

        code.AppendLine("public class ExpressionCheck {");
        var variables = (context ?? Enumerable.Empty<ContextVariable>()).Select(v => (v.Name, v.Type))
            .Concat(script?.Params.Select(p => (p.Name, p.Type ?? typeof(object))) ?? [])
            .Concat(script?.Variables.Select(v => (v.Name, v.Type ?? typeof(object))) ?? []);
        foreach (var (name, type) in variables.DistinctBy(v => v.Name))
        {
            code.AppendLine($"{TypeHelper.GetRepresentation(type, true)} {name};");
        }

        code.AppendLine(isCode ? "void Run() {" : "object Run() { return (object)(");
        code.AppendLine("#line 1");
        code.AppendLine(text);
        code.AppendLine(isCode ? "}}" : "); }}");
        return new CSExpressionExecutor().AnalyzeCode(code.ToString(), "ExpressionCheck")
            .Select(e => e.ToString())
            .ToList();
    }
}
