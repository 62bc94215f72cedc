using System.Reactive;
using System.Reactive.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using ReactiveUI;
using VALVINOR.Core;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>
/// The rename dialog of a variable or parameter: the old name, how many steps of the script refer
/// to it, and the new name, which must be unique among the script's variables and parameters.
/// </summary>
public class RenameVariableViewModel : ReactiveObject
{
    public RenameVariableViewModel(string nameOfEntityToRename, int referenceCount, IEnumerable<string> takenNames)
    {
        NameOfEntityToRename = nameOfEntityToRename;
        ReferenceCount = referenceCount;
        NewEntityName = nameOfEntityToRename;
        var taken = takenNames.Where(name => name != nameOfEntityToRename).ToHashSet();

        this.WhenAnyValue(vm => vm.NewEntityName, name => !taken.Contains(name)).Subscribe(value => Unique = value);
        Replace = ReactiveCommand.Create(() => { }, this.WhenAnyValue(vm => vm.NewEntityName,
            name => !taken.Contains(name) && IsIdentifier(name) && name != nameOfEntityToRename));
    }

    public string NameOfEntityToRename { get; }

    public int ReferenceCount { get; }

    private string _newEntityName = string.Empty;
    private bool _unique;

    public string NewEntityName
    {
        get => _newEntityName;
        set => this.RaiseAndSetIfChanged(ref _newEntityName, value);
    }

    /// <summary>
    /// False while another variable or parameter holds the new name.
    /// </summary>
    public bool Unique
    {
        get => _unique;
        private set => this.RaiseAndSetIfChanged(ref _unique, value);
    }

    public ReactiveCommand<Unit, Unit> Replace { get; }

    public static bool IsIdentifier(string? name) =>
        !string.IsNullOrEmpty(name) && SyntaxFacts.IsValidIdentifier(name);

    /// <summary>
    /// Where the expression names the variable: identifiers of that name, but not members of
    /// something else (x.name) nor text inside strings.
    /// </summary>
    private static List<TextSpan> References(string expression, string name) =>
        SyntaxFactory.ParseExpression(expression).DescendantNodesAndSelf()
            .OfType<IdentifierNameSyntax>()
            .Where(id => id.Identifier.ValueText == name
                         && !(id.Parent is MemberAccessExpressionSyntax access && access.Name == id))
            .Select(id => id.Identifier.Span)
            .ToList();

    /// <summary>
    /// The expressions of one step (a nested script's arguments included).
    /// </summary>
    private static IEnumerable<(Func<string?> get, Action<string> set)> Expressions(AbstractStep step)
    {
        foreach (var value in step.PropertyValues)
        {
            yield return (() => value.Expression, text => value.Expression = text);
            if (value.Value is IScriptExpressionContainer container)
                foreach (var item in container.Expressions.OfType<ArgumentItem>())
                    yield return (() => item.Expression, text => item.Expression = text);
        }
    }

    private static IEnumerable<AbstractStep> Steps(AbstractStep step) => step.Childs.SelectMany(Steps).Prepend(step);

    /// <summary>
    /// How many steps refer to the name in one of their expressions.
    /// </summary>
    public static int CountReferences(Script script, string name)
    {
        return Steps(script.RootStep).Count(step => Expressions(step).Any(e => e.get() is { } text && References(text, name).Count > 0));
    }

    /// <summary>
    /// Writes the new name wherever an expression of the script refers to the old one.
    /// </summary>
    public static void RenameReferences(Script script, string oldName, string newName)
    {
        foreach (var (get, set) in Steps(script.RootStep).SelectMany(Expressions).ToList())
        {
            if (get() is not { } text || References(text, oldName) is not { Count: > 0 } spans)
                continue;
            foreach (var span in Enumerable.Reverse(spans))
                text = text.Remove(span.Start, span.Length).Insert(span.Start, newName);
            set(text);
        }
    }
}
