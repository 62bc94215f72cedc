using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using ReactiveUI;
using Studio.Interactions;
using Studio.Notifications;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen.Panels;
using VALVINOR.Engine;
using VALVINOR.Engine.Enums;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>
/// The run commands of a script document (run, pause, continue, step, stop, start from a step) through the
/// engine's ExecutionManager, and the panels they fill: the log, and while paused the context variables and
/// the watch expressions. A script error goes to the log and to the notifications, whose action shows the step.
/// </summary>
/// <remarks>
/// The engine pauses by itself on a step with a breakpoint (before the step, raising OnBreakpoint). Pause and
/// step hold the engine's thread in OnStepStarted, before the next step runs, so the paused step is known.
/// </remarks>
public class ScriptRunViewModel : ReactiveObject
{
    private readonly Func<Script?> _script;
    private readonly IStudioNotificationManager _notifications;
    private readonly Action<Script, AbstractStep> _navigateToStep;
    private readonly ManualResetEventSlim _resume = new(true);
    private ExecutionManager? _manager;
    private volatile bool _breakOnNextStep;
    private volatile bool _skipOne;
    private volatile bool _stopping;
    private AbstractStep? _runningStep;
    private AbstractStep? _currentStep;
    private bool _isRunning;
    private bool _isPaused;

    /// <param name="script">The script of the document (saved or not).</param>
    /// <param name="navigateToStep">Shows a step in the document (tree, flowchart).</param>
    public ScriptRunViewModel(Func<Script?> script, IStudioNotificationManager notifications, Action<Script, AbstractStep> navigateToStep)
    {
        _script = script;
        _notifications = notifications;
        _navigateToStep = navigateToStep;
        Log = new LogPanelViewModel(step => _navigateToStep(_script()!, step));

        var notRunning = this.WhenAnyValue(x => x.IsRunning, running => !running);
        var paused = this.WhenAnyValue(x => x.IsPaused);
        var runningNotPaused = this.WhenAnyValue(x => x.IsRunning, x => x.IsPaused, (running, p) => running && !p);
        Run = ReactiveCommand.CreateFromTask(() => StartAsync(null), notRunning);
        StartFromStep = ReactiveCommand.CreateFromTask<AbstractStep>(StartAsync, notRunning);
        Pause = ReactiveCommand.Create(() => { _breakOnNextStep = true; }, runningNotPaused);
        Continue = ReactiveCommand.Create(() => Resume(false), paused);
        Step = ReactiveCommand.Create(() => Resume(true), paused);
        Stop = ReactiveCommand.Create(StopRun, this.WhenAnyValue(x => x.IsRunning));
    }

    public LogPanelViewModel Log { get; }

    public ContextVariablesPanelViewModel ContextVariables { get; } = new();

    public WatchPanelViewModel Watch { get; } = new();

    /// <summary>The step running now, or the one the run is paused before.</summary>
    public AbstractStep? CurrentStep { get => _currentStep; private set => this.RaiseAndSetIfChanged(ref _currentStep, value); }

    public bool IsRunning { get => _isRunning; private set => this.RaiseAndSetIfChanged(ref _isRunning, value); }

    public bool IsPaused { get => _isPaused; private set => this.RaiseAndSetIfChanged(ref _isPaused, value); }

    public ReactiveCommand<Unit, Unit> Run { get; }

    public ReactiveCommand<AbstractStep, Unit> StartFromStep { get; }

    public ReactiveCommand<Unit, Unit> Pause { get; }

    public ReactiveCommand<Unit, Unit> Continue { get; }

    /// <summary>Runs the paused step and pauses before the next one.</summary>
    public ReactiveCommand<Unit, Unit> Step { get; }

    public ReactiveCommand<Unit, Unit> Stop { get; }

    private async Task StartAsync(AbstractStep? startStep)
    {
        var script = _script();
        if (script is null)
        {
            return;
        }

        // A run starts from the script as edited: the engine writes each run's final values back on the parameters,
        // which would otherwise stand in for their defaults in the next run.
        foreach (var parameter in script.Params)
        {
            parameter.Value = null;
        }

        if (ApplicationSettings.Default.LogClearingMode == LogClearingMode.OnNewDebug)
        {
            Log.Logs.Clear();
        }

        var manager = _manager = new ExecutionManager { Directory = Path.GetDirectoryName(script.Path) };
        _breakOnNextStep = _skipOne = _stopping = false;
        _resume.Set();
        IsRunning = true;
        manager.OnLog += (_, e) =>
        {
            // The run's log also goes to the Studio's log file (StudioLogging), which the log export collects.
            NLog.LogManager.GetLogger(e.LoggerName).Log(e);
            var step = _runningStep;
            OnUi(() => Log.Add(e.Level, e.FormattedMessage, step));
        };
        manager.OnStepStarted += OnStepStarted;
        manager.OnBreakpoint += step =>
        {
            _breakOnNextStep = false;
            _skipOne = true;
            OnUi(() => ShowPaused(step));
        };
        manager.OnStepException += PauseOnException;
        manager.OnScriptException += info => OnUi(() => ShowError(script, info));
        manager.OnRuntimeException += info => OnUi(() => ShowError(script, info));
        try
        {
            await manager.StartAsync(script, null, startStep);
        }
        finally
        {
            OnUi(() =>
            {
                IsRunning = false;
                IsPaused = false;
                CurrentStep = null;
                ContextVariables.Update(null);
                Watch.Update(null);
            });
        }
    }

    // Runs on the engine's thread, before each step.
    private void OnStepStarted(AbstractStep step)
    {
        _runningStep = step;
        if (_skipOne)
        {
            // The step the engine paused on at its breakpoint now runs.
            _skipOne = false;
        }
        else if (_breakOnNextStep)
        {
            _breakOnNextStep = false;
            _resume.Reset();
            OnUi(() => ShowPaused(step));
            _resume.Wait();
            if (_stopping)
            {
                throw new OperationCanceledException();
            }
        }

        OnUi(() =>
        {
            CurrentStep = step;
            // With highlighting while debugging on, the running step is shown selected (the engine holds it a while).
            if (ApplicationSettings.Default.EnableHighliteOnDebug && IsRunning && step.RootStep == _script()?.RootStep)
            {
                _navigateToStep(_script()!, step);
            }
        });
    }

    // Runs on the engine's thread when a step fails. With the setting on (for every error, or for those the script
    // doesn't handle), the run pauses on the failing step as at a breakpoint, then asks whether to go on, goes on (the
    // error takes its way) or stops, as the handling setting says.
    private void PauseOnException(ScriptExceptionInfo info, bool handled)
    {
        var settings = ApplicationSettings.Default;
        if (info.Step is not { } step || settings.PauseOnScriptException == PauseOnScriptExceptionMode.Disabled
            || (handled && settings.PauseOnScriptException == PauseOnScriptExceptionMode.Unhandled))
        {
            return;
        }

        _resume.Reset();
        OnUi(() =>
        {
            ShowPaused(step);
            var goOn = settings.PauseOnScriptExceptionHandlingMode switch
            {
                PauseOnScriptExceptionHandlingMode.Ask => MessageInteractions.ConfirmContinueAfterScriptException
                    .Handle($"{step.Title}: {info.Exception.Message}"),
                var mode => Observable.Return(mode == PauseOnScriptExceptionHandlingMode.Continue),
            };
            // The answer is acted on after the message box has closed (from within its closing, the resume was lost).
            goOn.Subscribe(answer => OnUi(() =>
            {
                if (answer)
                {
                    Resume(false);
                }
                else
                {
                    StopRun();
                }
            }));
        });
        _resume.Wait();
        if (_stopping)
        {
            throw new OperationCanceledException();
        }
    }

    private void ShowPaused(AbstractStep step)
    {
        if (_manager is null || !IsRunning)
        {
            return;
        }

        var script = _script()!;
        var namespaces = Coder.DefaultNamespaces.Concat(script.Namespaces).Distinct().ToList();
        IsPaused = true;
        CurrentStep = step;
        ContextVariables.Update(_manager.Context, namespaces);
        Watch.Update(_manager.Context, namespaces);
        if (step.RootStep == script.RootStep)
        {
            _navigateToStep(script, step);
        }
    }

    private void Resume(bool breakOnNextStep)
    {
        IsPaused = false;
        ContextVariables.Update(null);
        Watch.Update(null);
        _breakOnNextStep = breakOnNextStep;
        _manager?.Resume();
        _resume.Set();
    }

    private void StopRun()
    {
        _stopping = true;
        _manager?.Stop();
        _resume.Set();
    }

    private void ShowError(Script script, ScriptExceptionInfo info)
    {
        var message = info.Step is null ? info.Exception.Message : $"{info.Step.Title}: {info.Exception.Message}";
        Log.Logs.Add(new LogItemViewModel(VALVINOR.Core.Base.LogLevel.Error, message, info.Step));
        var step = info.Step;
        _notifications.Notify(new StudioNotification(StudioNotificationType.Error, message,
            step is null ? null : () => _navigateToStep(script, step)));
    }

    private static void OnUi(Action action)
    {
        Dispatcher.UIThread.Post(action);
    }
}
