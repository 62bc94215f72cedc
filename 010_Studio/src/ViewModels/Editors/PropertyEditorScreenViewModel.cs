using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using VALVINOR.Engine;
using VALVINOR.Logic;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The window of a value's editor: it routes to the editor and accepts through it.
/// <see cref="SwitchEditorMode"/> switches to another editor of the same value where there is one
/// (the XPath editor comes with its own issue); null here.
/// </summary>
public class PropertyEditorScreenViewModel : ReactiveObject, IScreen
{
    private PropertyEditorScreenViewModel()
    {
        AcceptChangesCommand = ReactiveCommand.CreateFromObservable(() =>
            Router.GetCurrentViewModel() is ExpressionPropertyEditorViewModel editor
                ? editor.AcceptChangesCommand.Execute()
                : Observable.Return(Unit.Default));
    }

    public RoutingState Router { get; } = new();

    public ReactiveCommand<Unit, Unit>? SwitchEditorMode { get; }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    public static PropertyEditorScreenViewModel CreateExpressionOrXPathEditor(StepPropertyValue stepPropertyValue,
        AbstractStep? step, ScriptDocumentViewModel? scriptDocument, Context? contextManager)
    {
        var screen = new PropertyEditorScreenViewModel();
        screen.Router.Navigate
            .Execute(new ExpressionPropertyEditorViewModel(screen, stepPropertyValue, step, scriptDocument, contextManager))
            .Subscribe();
        return screen;
    }
}
