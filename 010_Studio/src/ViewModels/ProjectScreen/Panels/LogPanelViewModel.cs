using System;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using VALVINOR.Core.Base;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>The log of the script runs: one line per log event, each with the step that wrote it.</summary>
public class LogPanelViewModel : ReactiveObject
{
    private LogItemViewModel? _selectedItem;

    public LogPanelViewModel(Action<AbstractStep>? navigateToStep = null)
    {
        ClearLogs = ReactiveCommand.Create(() => Logs.Clear());
        NavigateToStep = ReactiveCommand.Create(
            () => navigateToStep?.Invoke(SelectedItem!.Step!),
            this.WhenAnyValue(x => x.SelectedItem, item => item?.Step is not null));
    }

    public ObservableCollection<LogItemViewModel> Logs { get; } = new();

    public LogItemViewModel? SelectedItem { get => _selectedItem; set => this.RaiseAndSetIfChanged(ref _selectedItem, value); }

    public ReactiveCommand<Unit, Unit> ClearLogs { get; }

    public ReactiveCommand<Unit, Unit> NavigateToStep { get; }

    public void Add(NLog.LogLevel level, string message, AbstractStep? step)
    {
        Logs.Add(new LogItemViewModel(Enum.Parse<LogLevel>(level.Name), message, step));
    }
}

public class LogItemViewModel : ReactiveObject
{
    public LogItemViewModel(LogLevel level, string message, AbstractStep? step = null)
    {
        Level = level;
        Message = message;
        Step = step;
    }

    public LogLevel Level { get; }

    public string Message { get; }

    /// <summary>The step that was running when the line was written.</summary>
    public AbstractStep? Step { get; }
}
