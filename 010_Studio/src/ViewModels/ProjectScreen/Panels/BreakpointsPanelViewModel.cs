using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels.Enums;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The breakpoints of the scripts: listed for every open script, the project's scripts or the current one;
/// removed one by one or all at once; a double click goes to the step.
/// </summary>
public class BreakpointsPanelViewModel : ReactiveObject
{
    private readonly Func<BreakpointDisplayType, IEnumerable<Script>> _scripts;
    private BreakpointDisplayType _displayType = BreakpointDisplayType.Script;
    private BreakpointViewModel? _selectedBreakpoint;

    /// <param name="scripts">The scripts each display type covers.</param>
    /// <param name="focusOnStep">Shows a step in its script.</param>
    public BreakpointsPanelViewModel(Func<BreakpointDisplayType, IEnumerable<Script>> scripts, Action<Script, AbstractStep> focusOnStep)
    {
        _scripts = scripts;
        var hasSelection = this.WhenAnyValue(x => x.SelectedBreakpoint).Select(b => b is not null);
        RemoveAllBreakpoints = ReactiveCommand.Create(() =>
        {
            foreach (var breakpoint in Breakpoints.ToList())
            {
                breakpoint.Step.HaveBreakPoint = false;
            }

            Update();
        });
        RemoveBreakpointFromStep = ReactiveCommand.Create(() =>
        {
            SelectedBreakpoint!.Step.HaveBreakPoint = false;
            Update();
        }, hasSelection);
        FocusOnStep = ReactiveCommand.Create(() => focusOnStep(SelectedBreakpoint!.Script, SelectedBreakpoint.Step), hasSelection);
        this.WhenAnyValue(x => x.DisplayType).Subscribe(_ => Update());
    }

    public ObservableCollection<BreakpointViewModel> Breakpoints { get; } = new();

    public BreakpointDisplayType DisplayType { get => _displayType; set => this.RaiseAndSetIfChanged(ref _displayType, value); }

    public BreakpointViewModel? SelectedBreakpoint { get => _selectedBreakpoint; set => this.RaiseAndSetIfChanged(ref _selectedBreakpoint, value); }

    public ReactiveCommand<Unit, Unit> RemoveAllBreakpoints { get; }

    public ReactiveCommand<Unit, Unit> RemoveBreakpointFromStep { get; }

    public ReactiveCommand<Unit, Unit> FocusOnStep { get; }

    /// <summary>Lists again the breakpoints of the scripts (after a breakpoint was set or cleared on a step).</summary>
    public void Update()
    {
        Breakpoints.Clear();
        foreach (var script in _scripts(DisplayType).Distinct())
        {
            foreach (var step in Descendants(script.RootStep).Where(s => s.HaveBreakPoint))
            {
                Breakpoints.Add(new BreakpointViewModel(script, step));
            }
        }
    }

    internal static IEnumerable<AbstractStep> Descendants(AbstractStep step)
    {
        foreach (var child in step.Childs)
        {
            yield return child;
            foreach (var nested in Descendants(child))
            {
                yield return nested;
            }
        }
    }
}

/// <summary>One row of the breakpoints panel: the script and its step.</summary>
public class BreakpointViewModel
{
    public BreakpointViewModel(Script script, AbstractStep step)
    {
        Script = script;
        Step = step;
    }

    public Script Script { get; }

    public AbstractStep Step { get; }
}
