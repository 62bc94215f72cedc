using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using VALVINOR.Engine;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The step properties panel: the step selected in the open script, edited through the engine's
/// step itself (its name, enabled flag, option, values and error handling). The project screen
/// sets the document, and the context whose variables the editors offer; while the context is
/// disabled (a run whose steps go on, not paused) the panel shows a hint instead.
/// </summary>
public class StepPropertiesPanelViewModel : ReactiveObject
{
    private ScriptDocumentViewModel? _scriptDocument;
    private Context? _scriptContext;
    private bool _isContextDisabled;
    private readonly ObservableAsPropertyHelper<AbstractStep?> _step;

    public StepPropertiesPanelViewModel()
    {
        _step = this.WhenAnyValue(vm => vm.ScriptDocument!.SelectedStep)
            .ToProperty(this, vm => vm.Step);

        // An edit of the step (its name, flag, option, error handling or a value) marks the script changed, so
        // saving writes it.
        this.WhenAnyValue(vm => vm.Step)
            .Select(step => step is null
                ? Observable.Empty<Unit>()
                : Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => step.PropertyChanged += h, h => step.PropertyChanged -= h)
                    .Where(e => e.EventArgs.PropertyName is nameof(ExecutableStep.Text) or nameof(ExecutableStep.EnableStatus)
                        or nameof(AbstractStep.SelectedOptionItem) or nameof(ExecutableStep.ExceptionHandlingMode)
                        or nameof(ExecutableStep.RetryCount))
                    .Select(_ => Unit.Default)
                    .Merge(step.PropertyValues.Select(spv => Observable.FromEventPattern<StepPropertyValueEventArgs>(
                            h => spv.OnValueExpressionChange += h, h => spv.OnValueExpressionChange -= h)
                        .Select(_ => Unit.Default)).Merge()))
            .Switch()
            .Subscribe(_ =>
            {
                if (ScriptDocument is not null)
                {
                    ScriptDocument.IsChanged = true;
                }
            });
    }

    public AbstractStep? Step => _step.Value;

    public ScriptDocumentViewModel? ScriptDocument
    {
        get => _scriptDocument;
        set => this.RaiseAndSetIfChanged(ref _scriptDocument, value);
    }

    public Context? ScriptContext
    {
        get => _scriptContext;
        set => this.RaiseAndSetIfChanged(ref _scriptContext, value);
    }

    public bool IsContextDisabled
    {
        get => _isContextDisabled;
        set => this.RaiseAndSetIfChanged(ref _isContextDisabled, value);
    }
}
