using System.Linq;
using System.Reactive;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>The "go to step" dialog: a step's global index (1 to the last one) picks the step to show.</summary>
public class GoToStepIndexViewModel : ReactiveObject
{
    private readonly Script _script;
    private string? _stepIndex;

    public GoToStepIndexViewModel(Script script)
    {
        _script = script;
        MaxIndex = script.RootStep.LastNestedChildGlobalIndex;
        ConfirmCommand = ReactiveCommand.Create(
            () => FindStep(int.Parse(StepIndex!)),
            this.WhenAnyValue(x => x.StepIndex, text => int.TryParse(text, out var index) && index >= MinIndex && index <= MaxIndex));
    }

    public int MinIndex => 1;

    public int MaxIndex { get; }

    /// <summary>The index as the number box gives it.</summary>
    public string? StepIndex { get => _stepIndex; set => this.RaiseAndSetIfChanged(ref _stepIndex, value); }

    /// <summary>Gives the step with the chosen index.</summary>
    public ReactiveCommand<Unit, AbstractStep?> ConfirmCommand { get; }

    private AbstractStep? FindStep(int index)
    {
        return BreakpointsPanelViewModel.Descendants(_script.RootStep).FirstOrDefault(step => step.GlobalIndex == index);
    }
}
