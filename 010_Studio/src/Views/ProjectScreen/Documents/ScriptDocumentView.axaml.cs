using System.Reactive.Disposables;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen.Documents;

/// <summary>
/// A script document: the script's steps as a tree (nested as in the file); Delete, Ctrl+C, Ctrl+V and Alt+Up/Down
/// run the document's step commands on the selected step.
/// </summary>
public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
    public ScriptDocumentView()
    {
        InitializeComponent();
        scriptTreeView.ScriptViewVariant = ApplicationSettings.Default.ScriptViewVariant;
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Script.RootStep.Childs, v => v.scriptTreeView.ItemsSource).DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedStep, v => v.scriptTreeView.SelectedItem).DisposeWith(d);
            // The run commands of the project screen act on the active document's script.
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Run, v => v.runButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.StartFromStep, v => v.startFromStepButton, vm => vm.SelectedStep).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Pause, v => v.pauseButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Continue, v => v.continueButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Step, v => v.stepButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen!.Run.Stop, v => v.stopButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ToggleBreakpoint, v => v.breakpointButton).DisposeWith(d);
        });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.Delete), Command = new RelayCommand(() => ViewModel?.DeleteSelectedStep) });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.C, KeyModifiers.Control), Command = new RelayCommand(() => ViewModel?.CopySelectedStep) });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.V, KeyModifiers.Control), Command = new RelayCommand(() => ViewModel?.PasteStep) });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.Up, KeyModifiers.Alt), Command = new RelayCommand(() => ViewModel?.MoveSelectedStepUp) });
        scriptTreeView.KeyBindings.Add(new KeyBinding { Gesture = new KeyGesture(Key.Down, KeyModifiers.Alt), Command = new RelayCommand(() => ViewModel?.MoveSelectedStepDown) });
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
