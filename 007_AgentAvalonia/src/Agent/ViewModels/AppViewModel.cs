using System;
using System.Reactive;
using ReactiveUI;

namespace Agent.ViewModels
{
    /// <summary>
    /// The application's commands: show the settings window (while it is hidden) and exit; the App
    /// handles both interactions.
    /// </summary>
    public class AppViewModel : ReactiveObject
    {
        public AppViewModel(IObservable<bool> showMainWindow, SettingsViewModel settingsViewModel)
        {
            ShowWindowCommand = ReactiveCommand.CreateFromObservable(() => ShowWindowInteraction.Handle(settingsViewModel), showMainWindow);
            ExitCommand = ReactiveCommand.CreateFromObservable(() => ExitInteraction.Handle(Unit.Default));
        }

        public Interaction<SettingsViewModel, Unit> ShowWindowInteraction { get; } = new();

        public Interaction<Unit, Unit> ExitInteraction { get; } = new();

        public ReactiveCommand<Unit, Unit> ShowWindowCommand { get; }

        public ReactiveCommand<Unit, Unit> ExitCommand { get; }
    }
}
