using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using System.Xml;
using ReactiveUI;
using Studio.Interactions;
using Studio.Project.Helpers;
using Studio.ViewModels.ProjectScreen.Panels;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>
/// One open script: a document of the project screen. It holds the engine's <see cref="VALVINOR.Logic.Script"/>
/// (read and written by <see cref="FileSaver"/>), the selected step, whether it changed since it was read or saved,
/// and the tree commands on its steps.
/// </summary>
public class ScriptDocumentViewModel : ReactiveObject
{
    private bool _isChanged;
    private AbstractStep? _selectedStep;

    public ScriptDocumentViewModel(Script script, ProjectScreenViewModel? projectScreen = null)
    {
        Script = script;
        ProjectScreen = projectScreen;

        var selected = this.WhenAnyValue(x => x.SelectedStep);
        DeleteSelectedStep = ReactiveCommand.Create(DeleteStep, selected.Select(step => step is { CanBeDeleted: true, Parent: not null }));
        MoveSelectedStepUp = ReactiveCommand.Create(() => MoveStep(-1), selected.Select(step => CanMove(step, -1)));
        MoveSelectedStepDown = ReactiveCommand.Create(() => MoveStep(1), selected.Select(step => CanMove(step, 1)));
        CopySelectedStep = ReactiveCommand.CreateFromObservable(() => SystemInteractions.SetClipboardData.Handle((DataFormats.CopyStepFormat,
            (SelectedSteps.Count > 0 ? SelectedSteps : [SelectedStep!]).Select(SerializeStep).ToList())), selected.Select(step => step is { IsRoot: false }));
        PasteStep = ReactiveCommand.CreateFromObservable(() => SystemInteractions.GetClipboardData.Handle(DataFormats.CopyStepFormat).Select(PasteCopiedSteps));
        OpenScriptInNewTab = ReactiveCommand.Create<string>(path => ProjectScreen?.OpenScript(path));
        ToggleBreakpoint = ReactiveCommand.Create(() =>
        {
            SelectedStep!.HaveBreakPoint = !SelectedStep.HaveBreakPoint;
            ProjectScreen?.Breakpoints.Update();
        }, selected.Select(step => step is { IsRoot: false, CanHaveBreakPoint: true }));
        StartByStep = ReactiveCommand.Create<AbstractStep, AbstractStep>(step => step);

        // Picking a jump's target: while tracking, the next step selected is handed to the properties view (which
        // writes it into the jump's Target) and the jump is selected again.
        ScriptWalker = new ScriptWalker(script);
        var tracking = this.WhenAnyValue(x => x.IsTrackingHoveredStep);
        StartTrackingHoveredStepCommand = ReactiveCommand.Create(() =>
        {
            _trackingStep = SelectedStep;
            IsTrackingHoveredStep = true;
        }, tracking.Select(on => !on));
        CancelTrackingHoveredStepCommand = ReactiveCommand.Create(() => { IsTrackingHoveredStep = false; }, tracking);
        selected.Where(step => IsTrackingHoveredStep && step is ExecutableStep && step != _trackingStep)
            .Subscribe(step =>
            {
                IsTrackingHoveredStep = false;
                GetHoveredStep.Handle((ExecutableStep)step!)
                    .Catch<Unit, UnhandledInteractionException<ExecutableStep, Unit>>(_ => Observable.Empty<Unit>())
                    .Subscribe();
                SelectedStep = _trackingStep;
            });
        NavigateToExecutableStepByStepIdCommand = ReactiveCommand.Create<string>(
            id => SelectedStep = ScriptWalker.FindAllStepsByCriteria(null, step => step.Id == id, true).FirstOrDefault(),
            this.WhenAnyValue(x => x.IsExecutableStepWithIdPresent));
    }

    private AbstractStep? _trackingStep;
    private bool _isTrackingHoveredStep;
    private bool _isExecutableStepWithIdPresent;

    public ScriptWalker ScriptWalker { get; }

    /// <summary>The context of the project screen's run (its variables, for the editors' completion); none before a run.</summary>
    public Context? ScriptContext => ProjectScreen?.Run.ContextVariables.Context;

    public bool IsTrackingHoveredStep { get => _isTrackingHoveredStep; set => this.RaiseAndSetIfChanged(ref _isTrackingHoveredStep, value); }

    /// <summary>Whether the selected jump's target is a step of this script (the properties view finds it).</summary>
    public bool IsExecutableStepWithIdPresent
    {
        get => _isExecutableStepWithIdPresent;
        set => this.RaiseAndSetIfChanged(ref _isExecutableStepWithIdPresent, value);
    }

    public Interaction<ExecutableStep, Unit> GetHoveredStep { get; } = new();

    public ReactiveCommand<Unit, Unit> StartTrackingHoveredStepCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelTrackingHoveredStepCommand { get; }

    public ReactiveCommand<string, Unit> NavigateToExecutableStepByStepIdCommand { get; }

    public Script Script { get; }

    public ProjectScreenViewModel? ProjectScreen { get; }

    public ProjectTreeViewModel? ProjectTree => ProjectScreen?.ProjectTree;

    /// <summary>The folder of the script, where relative paths in it start.</summary>
    public string? Catalog => Script.Path is null ? null : System.IO.Path.GetDirectoryName(Script.Path);

    public string? Path => Script.Path;

    public string Name => Script.Name ?? string.Empty;

    /// <summary>The tab's title: the name, with a star while there are unsaved changes.</summary>
    public string Title => IsChanged ? Name + "*" : Name;

    public bool IsChanged
    {
        get => _isChanged;
        set
        {
            this.RaiseAndSetIfChanged(ref _isChanged, value);
            this.RaisePropertyChanged(nameof(Title));
        }
    }

    public AbstractStep? SelectedStep { get => _selectedStep; set => this.RaiseAndSetIfChanged(ref _selectedStep, value); }

    /// <summary>A step joined the script through <see cref="AddStep"/> (the activity panel, a paste), before it is selected.</summary>
    public event Action<AbstractStep>? StepAdded;

    /// <summary>The steps selected on the flowchart (the view hands its selection), which Copy takes over <see cref="SelectedStep"/>.</summary>
    public IList<AbstractStep> SelectedSteps { get; set; } = new List<AbstractStep>();

    public ReactiveCommand<Unit, Unit> DeleteSelectedStep { get; }
    public ReactiveCommand<Unit, Unit> MoveSelectedStepUp { get; }
    public ReactiveCommand<Unit, Unit> MoveSelectedStepDown { get; }
    public ReactiveCommand<Unit, Unit> CopySelectedStep { get; }
    public ReactiveCommand<Unit, Unit> PasteStep { get; }

    /// <summary>Sets or clears the breakpoint of the selected step (a double click on a flowchart node).</summary>
    public ReactiveCommand<Unit, Unit> ToggleBreakpoint { get; }

    /// <summary>Asks for a run that starts at the given step (a node's start button); the run subscribes to it.</summary>
    public ReactiveCommand<AbstractStep, AbstractStep> StartByStep { get; }

    /// <summary>Opens the script at the given path in a tab of its own.</summary>
    public ReactiveCommand<string, Unit> OpenScriptInNewTab { get; }

    public static ScriptDocumentViewModel Open(string path, ProjectScreenViewModel? projectScreen = null)
    {
        ActivityManager.Reload();
        var script = new FileSaver(path).ReadScript(out var exception);
        if (script is null)
        {
            throw new FileLoadException(exception?.Message, path, exception);
        }

        return new ScriptDocumentViewModel(script, projectScreen);
    }

    /// <summary>Writes the script to <paramref name="path"/> (by default where it was read) and clears the change mark.</summary>
    public void Save(string? path = null)
    {
        new FileSaver(path ?? Script.Path!).SaveScript(Script);
        IsChanged = false;
        this.RaisePropertyChanged(nameof(Path));
        this.RaisePropertyChanged(nameof(Name));
        this.RaisePropertyChanged(nameof(Title));
    }

    private void DeleteStep()
    {
        var step = SelectedStep!;
        step.Parent.Childs.Remove(step);
        SelectedStep = null;
        IsChanged = true;
    }

    /// <summary>A step moves among its siblings when it can be dragged and does not leave its parent's ends.</summary>
    private static bool CanMove(AbstractStep? step, int offset)
    {
        if (step is not { IsDragable: true, Parent: not null })
        {
            return false;
        }

        var index = step.Parent.Childs.IndexOf(step) + offset;
        return index >= 0 && index < step.Parent.Childs.Count;
    }

    private void MoveStep(int offset)
    {
        var step = SelectedStep!;
        var parent = step.Parent;
        var index = parent.Childs.IndexOf(step);
        parent.Childs.Move(index, index + offset);
        SelectedStep = step;
        IsChanged = true;
    }

    /// <summary>
    /// Pastes the steps on the clipboard (copies, with their children and new ids) after the selected step, or into the
    /// selected step when it holds children, or at the end of the script, in the order they were copied.
    /// </summary>
    private Unit PasteCopiedSteps(object? data)
    {
        foreach (var text in data as List<string> ?? [])
        {
            using var reader = XmlReader.Create(new StringReader(text));
            var copy = (AbstractStep)StepSerializer.ReadObject(reader)!;
            copy.UpdateId(withChildren: true);
            // Without the place it had, the copy shows below the flowchart rather than over the step it was copied from.
            copy.SetFlowchartStepPosition(null, false);
            AddStep(copy);
        }

        return Unit.Default;
    }

    /// <summary>
    /// A step in the engine's serialized form, for the clipboard: a copy of it in an empty container, so that the
    /// parent the step refers to doesn't bring the rest of the script along.
    /// </summary>
    private string SerializeStep(AbstractStep step)
    {
        var copy = CloneStep(step);
        StepFactory.Create(typeof(Container)).Add(copy);
        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text))
            StepSerializer.WriteObject(writer, copy);
        return text.ToString();
    }

    private static DataContractSerializer StepSerializer => new(typeof(AbstractStep), ActivityManager.SerializableTypes);

    /// <summary>
    /// Adds a step after the selected step, or into the selected step when it holds children, or at the end of the
    /// script; <see cref="StepAdded"/> tells the view, and the new step is selected.
    /// </summary>
    public void AddStep(AbstractStep step)
    {
        var target = SelectedStep;
        if (target is null || target.IsRoot)
        {
            Script.RootStep.Add(step);
        }
        else if (target.CanHasChilds && target.IsDisplayedAsTree)
        {
            target.Add(step);
        }
        else
        {
            target.Parent.Insert(target.Parent.Childs.IndexOf(target) + 1, new[] { step });
        }

        StepAdded?.Invoke(step);
        SelectedStep = step;
        IsChanged = true;
    }

    /// <summary>A deep copy of a step: the script is copied through its serializer and the step taken out of the copy.</summary>
    private AbstractStep CloneStep(AbstractStep step)
    {
        var serializer = new DataContractSerializer(typeof(Script), ActivityManager.SerializableTypes);
        using var stream = new MemoryStream();
        serializer.WriteObject(stream, Script);
        stream.Position = 0;
        var copy = (Script)serializer.ReadObject(stream)!;
        var found = Flatten(copy.RootStep).First(s => s.Id == step.Id);
        found.Parent.Childs.Remove(found);
        return found;
    }

    private static IEnumerable<AbstractStep> Flatten(AbstractStep step) => step.Childs.SelectMany(Flatten).Prepend(step);
}
