using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools;
using VALVINOR.Logic;

namespace Studio.Views.ProjectScreen.Documents;

/// <summary>
/// A script document: the script's steps as a flowchart or a tree (nested as in the file), as the setting
/// ScriptViewVariant picks; Delete, Ctrl+C, Ctrl+V and Alt+Up/Down
/// run the document's step commands on the selected step.
/// </summary>
public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
    public ScriptDocumentView()
    {
        InitializeComponent();
        scriptTreeView.ScriptViewVariant = ApplicationSettings.Default.ScriptViewVariant;
        // The setting picks the view: the flowchart, or the tree (condensed or as strings).
        flowchart.IsVisible = ApplicationSettings.Default.ScriptViewVariant == ScriptViewVariant.Flowchart;
        scriptTreeView.IsVisible = !flowchart.IsVisible;
        flowchart.SelectedSteps = new ObservableCollection<AbstractStep>();
        var showingStepWithoutNode = false;
        flowchart.SelectedSteps.CollectionChanged += (_, _) =>
        {
            if (ViewModel is not null && flowchart.IsVisible && !showingStepWithoutNode)
                ViewModel.SelectedStep = flowchart.SelectedSteps.LastOrDefault();
        };
        // What the flowchart edits (moves, resizes, drops, connections, alignment, deletion) marks the script changed.
        var flowchartEdits = Observable.FromEventPattern(h => flowchart.ViewModel.NodePositionChangedOnDrag += h, h => flowchart.ViewModel.NodePositionChangedOnDrag -= h).Select(_ => Unit.Default)
            .Merge(flowchart.ViewModel.AlignStepsCommand)
            .Merge(flowchart.ViewModel.DeleteSelectedStepsAndArrowsCommand)
            .Merge(Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(h => flowchart.ViewModel.Items.CollectionChanged += h, h => flowchart.ViewModel.Items.CollectionChanged -= h).Select(_ => Unit.Default));
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Script.RootStep.Childs, v => v.scriptTreeView.ItemsSource).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedStep, v => v.scriptTreeView.SelectedItem).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Script, v => v.flowchart.Script).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Script.RootStep, v => v.flowchart.RootStep).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ToggleBreakpoint, v => v.flowchart.ToggleBreakpointCommand).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.StartByStep, v => v.flowchart.StartByStepCommand).DisposeWith(d);
            ViewModel!.SelectedSteps = flowchart.SelectedSteps;
            flowchartEdits.Where(_ => flowchart.RootContainerNode is not null).Subscribe(_ => ViewModel!.IsChanged = true).DisposeWith(d);
            // The run commands of the project screen act on the active document's script.
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Run, v => v.runButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.StartFromStep, v => v.startFromStepButton, vm => vm.SelectedStep).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Pause, v => v.pauseButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Continue, v => v.continueButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Step, v => v.stepButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Stop, v => v.stopButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ToggleBreakpoint, v => v.breakpointButton).DisposeWith(d);
            ViewModel!.StartByStep.Subscribe(step => ViewModel.ProjectScreen?.Run.StartFromStep.Execute(step).Subscribe()).DisposeWith(d);
            // A step added outside the flowchart (the activity panel, a paste) has no node yet; it is placed below the
            // flowchart, under the step before it, and scrolled to.
            Observable.FromEvent<AbstractStep>(h => ViewModel!.StepAdded += h, h => ViewModel!.StepAdded -= h)
                .Where(_ => flowchart.IsVisible && flowchart.RootContainerNode is not null)
                .Subscribe(step =>
                {
                    var before = flowchart.ViewModel.FindStepNode(step.Parent.Childs.ElementAtOrDefault(step.Parent.Childs.IndexOf(step) - 1) ?? step.Parent);
                    step.SetFlowchartStepPosition(step.PositionOnFlowchart ?? new System.Numerics.Vector2(before?.X ?? 0, (float)flowchart.ViewModel.Height), false);
                    flowchart.Reload();
                    Avalonia.Threading.Dispatcher.UIThread.Post(() => flowchart.SelectStep(step));
                }).DisposeWith(d);
            // A step shown from elsewhere (a search result, a breakpoint, go to step, the running or paused step) is
            // selected on the flowchart too; one with no node of its own (inside a Try catch) leaves no node selected.
            this.WhenAnyValue(v => v.ViewModel!.SelectedStep)
                .Where(step => step is not null && flowchart.IsVisible && !flowchart.SelectedSteps.Contains(step))
                .Subscribe(step =>
                {
                    showingStepWithoutNode = flowchart.RootContainerNode is not null && flowchart.ViewModel.FindStepNode(step!) is null;
                    flowchart.SelectedSteps.Clear();
                    if (!showingStepWithoutNode)
                        flowchart.SelectedSteps.Add(step!);
                    showingStepWithoutNode = false;
                }).DisposeWith(d);
            // Enter searches the open scripts (the results fill the search tool); "Go to step" asks for a step's index.
            searchTextBox.GetObservable(KeyDownEvent).Where(e => e.Key == Key.Enter && !string.IsNullOrEmpty(searchTextBox.Text))
                .Select(_ => searchTextBox.Text!).InvokeCommand(this, v => v.ViewModel!.ProjectScreen!.Search).DisposeWith(d);
            goToStepButton.GetObservable(Button.ClickEvent).Subscribe(async _ => await GoToStepAsync()).DisposeWith(d);
        });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.Delete), Command = new RelayCommand(() => ViewModel?.DeleteSelectedStep) });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.C, KeyModifiers.Control), Command = new RelayCommand(() => ViewModel?.CopySelectedStep) });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.V, KeyModifiers.Control), Command = new RelayCommand(() => ViewModel?.PasteStep) });
        // On the flowchart, Ctrl+C and Ctrl+V that no text box took (a key binding would take them first) copy and paste the selected steps.
        flowchart.KeyDown += (_, e) =>
        {
            if (e.KeyModifiers == KeyModifiers.Control && e.Key is Key.C or Key.V)
                new RelayCommand(() => e.Key == Key.C ? ViewModel?.CopySelectedStep : ViewModel?.PasteStep).Execute(null);
        };
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.Up, KeyModifiers.Alt), Command = new RelayCommand(() => ViewModel?.MoveSelectedStepUp) });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.Down, KeyModifiers.Alt), Command = new RelayCommand(() => ViewModel?.MoveSelectedStepDown) });
    }

    private async Task GoToStepAsync()
    {
        var script = ViewModel!.Script;
        var goTo = new GoToStepIndexViewModel(script);
        AbstractStep? step = null;
        using var found = goTo.ConfirmCommand.Subscribe(s => step = s);
        if (await new GoToStepIndexView { ViewModel = goTo }.ShowDialog<bool>(this.GetWindow()!) && step is not null)
        {
            ViewModel.ProjectScreen?.NavigateToStep(script, step);
        }
    }

    /// <summary>Runs the view model's command of the moment (the view model may change after the key is bound).</summary>
    private sealed class RelayCommand(Func<System.Windows.Input.ICommand?> command) : System.Windows.Input.ICommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            if (command() is { } c && c.CanExecute(null))
            {
                c.Execute(null);
            }
        }
    }
}
