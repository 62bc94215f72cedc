using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using VALVINOR.Engine;
using VALVINOR.Enums;
using VALVINOR.Logic;
using VisualProvider;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The window of a value's editor: it routes to the editor and accepts through it.
/// <see cref="SwitchEditorMode"/> switches between the expression editor and the XPath editor of a
/// value whose property names an XPath visual provider (leaving the XPath editor asks first); null
/// for other values.
/// </summary>
public class PropertyEditorScreenViewModel : ReactiveObject, IScreen
{
    private PropertyEditorScreenViewModel(StepPropertyValue stepPropertyValue, AbstractStep? step,
        ScriptDocumentViewModel? scriptDocument, Context? scriptContext)
    {
        AcceptChangesCommand = ReactiveCommand.CreateFromObservable(() => Router.GetCurrentViewModel() switch
        {
            ExpressionPropertyEditorViewModel editor => editor.AcceptChangesCommand.Execute(),
            XPathPropertyEditorViewModel editor => editor.AcceptChangesCommand.Execute(),
            _ => Observable.Return(Unit.Default)
        });

        if (typeof(IVisualProviderXPath).IsAssignableFrom(stepPropertyValue.Property.VisualProviderType))
        {
            SwitchEditorMode = ReactiveCommand.CreateFromObservable(() => Router.GetCurrentViewModel() is XPathPropertyEditorViewModel xPathEditor
                ? xPathEditor.ConfirmSwitchEditor.Handle(Unit.Default).Where(yes => yes)
                    .SelectMany(_ => Router.NavigateAndReset.Execute(
                        new ExpressionPropertyEditorViewModel(this, stepPropertyValue, step, scriptDocument, scriptContext)))
                    .Select(_ => Unit.Default)
                : Router.NavigateAndReset.Execute(
                        new XPathPropertyEditorViewModel(this, stepPropertyValue, step, scriptDocument, scriptContext))
                    .Select(_ => Unit.Default));
        }
    }

    public RoutingState Router { get; } = new();

    public ReactiveCommand<Unit, Unit>? SwitchEditorMode { get; }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    /// <summary>
    /// The XPath editor for a value of an XPath visual provider's property that holds no
    /// expression, else the expression editor.
    /// </summary>
    public static PropertyEditorScreenViewModel CreateExpressionOrXPathEditor(StepPropertyValue stepPropertyValue,
        AbstractStep? step, ScriptDocumentViewModel? scriptDocument, Context? scriptContext)
    {
        var screen = new PropertyEditorScreenViewModel(stepPropertyValue, step, scriptDocument, scriptContext);
        IRoutableViewModel editor = screen.SwitchEditorMode is not null
                                    && stepPropertyValue.DataType is not (StepPropertyValueDataType.Expression or StepPropertyValueDataType.Variable)
            ? new XPathPropertyEditorViewModel(screen, stepPropertyValue, step, scriptDocument, scriptContext)
            : new ExpressionPropertyEditorViewModel(screen, stepPropertyValue, step, scriptDocument, scriptContext);
        screen.Router.Navigate.Execute(editor).Subscribe();
        return screen;
    }
}
