using NLog;
using QLicense;
using Splat;
using VALVINOR.Core.ScriptEnvironment;
using VALVINOR.Engine.Exceptions;
using VALVINOR.Engine.Helper;
using VALVINOR.Logic;

namespace VALVINOR.Engine;

/// <summary>
/// Runs a script for a host (the Agent, the Studio's run and debug commands): starts the runtimer
/// on a worker thread, hands on its log lines and errors as events, and lets the host pause,
/// resume and stop the run.
/// </summary>
public class ExecutionManager
{
    public delegate void EventHandler(ExecutionManager manager);

    public delegate void ExceptionEventHandler(ScriptExceptionInfo exceptionInfo);

    private readonly object _sync = new();
    private CancellationTokenSource? _cancellation;
    private PauseTokenSource _pause = new();
    private string? _competitiveLicense;

    /// <summary>Raised once when a run ends, whether it finished, failed or was stopped.</summary>
    public event EventHandler? OnFinish;

    /// <summary>A step error that nothing in the script handled; the run ends.</summary>
    public event ExceptionEventHandler? OnScriptException;

    /// <summary>An error of the engine outside the steps (loading, parameters); the run ends.</summary>
    public event ExceptionEventHandler? OnRuntimeException;

    /// <summary>
    /// Raised on the run's thread when a step fails, before its error goes on; the flag is true when the script handles
    /// it (a retry, a TryCatch or a TryFix). A handler may hold the thread, to pause the run on the error.
    /// </summary>
    public event Action<ScriptExceptionInfo, bool>? OnStepException;

    /// <summary>The script's log lines (WriteLog) and, with the detail log, handled errors.</summary>
    public event System.EventHandler<LogEventInfo>? OnLog;

    /// <summary>Raised before each step runs.</summary>
    public event Action<AbstractStep>? OnStepStarted;

    /// <summary>Raised when the run pauses before a step with a breakpoint; call Resume to go on.</summary>
    public event Action<AbstractStep>? OnBreakpoint;

    public event System.EventHandler<ExecutionManagerScriptEvenArgs>? OnScriptStarted;

    public event System.EventHandler<ExecutionManagerScriptEvenArgs>? OnScriptFinished;

    /// <summary>The variables and parameters of the running (or last) run.</summary>
    public Context Context { get; private set; } = new();

    /// <summary>
    /// The folder relative script paths are resolved against when the script has no file path.
    /// </summary>
    public string? Directory { get; set; }

    private bool IsRunning { get; set; }

    public bool IsPaused => _pause.IsPauseRequested;

    /// <summary>True when a local licence file validates.</summary>
    public bool HaveLocalLicense => Validate.ValidateLicenseByPath(null).Status == LicenseStatus.Verified;

    public void SetCompetitiveLicense(string licString)
    {
        _competitiveLicense = licString;
    }

    /// <summary>
    /// Runs <paramref name="script"/> to its end. <paramref name="context"/> may carry values that
    /// the script's parameters take; <paramref name="startStep"/> starts the run at that step.
    /// Step and engine errors are reported through the events, not thrown.
    /// </summary>
    public async Task StartAsync(Script script, Context? context = null, AbstractStep? startStep = null, bool isDetailLog = false)
    {
        ArgumentNullException.ThrowIfNull(script);
        CancellationTokenSource cancellation;
        lock (_sync)
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("A script is already running.");
            }

            IsRunning = true;
            cancellation = _cancellation = new CancellationTokenSource();
            _pause = new PauseTokenSource();
            Context = context ?? new Context();
        }

        var runModeSetter = Locator.Current.GetService<IRunModeSetter>();
        if (runModeSetter is not null)
        {
            runModeSetter.IsRun = true;
        }

        var runtimer = new Runtimer(script, Context, script.Path, Directory, cancellation.Token, _pause)
        {
            IsDetailLog = isDetailLog
        };
        runtimer.OnLog += (sender, e) => OnLog?.Invoke(this, e);
        var highlite = Locator.Current.GetService<IDebugHighliteInfo>();
        runtimer.OnCurrentStep += (sender, e) =>
        {
            OnStepStarted?.Invoke((AbstractStep)sender!);
            if (highlite is { EnableHighliteOnDebug: true })
            {
                cancellation.Token.WaitHandle.WaitOne(highlite.HighlitingMilleconds);
            }
        };
        runtimer.OnScriptException += (info, e) => OnStepException?.Invoke(info, e.IsHandled);
        runtimer.OnBreakpoint += (sender, e) => OnBreakpoint?.Invoke((AbstractStep)sender!);
        runtimer.OnScriptStarted += (sender, e) => OnScriptStarted?.Invoke(this, new ExecutionManagerScriptEvenArgs(e.FilePath, e.Script));
        runtimer.OnScriptFinished += (sender, e) => OnScriptFinished?.Invoke(this, new ExecutionManagerScriptEvenArgs(e.FilePath, e.Script));

        try
        {
            await Task.Factory.StartNew(() => runtimer.Run(startStep), CancellationToken.None,
                TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }
        catch (Exception ex) when (Runtimer.IsCancellation(ex) && cancellation.IsCancellationRequested)
        {
            // Stopped by the host.
        }
        catch (Exception ex)
        {
            var info = runtimer.FailedStep is { } step
                ? new ScriptExceptionInfo(ex, step, script.Path)
                : null;
            if (info is not null)
            {
                OnScriptException?.Invoke(info);
            }
            else
            {
                OnRuntimeException?.Invoke(new ScriptExceptionInfo(ex, null, script.Path));
            }
        }
        finally
        {
            lock (_sync)
            {
                IsRunning = false;
                _cancellation = null;
            }

            cancellation.Dispose();
            if (runModeSetter is not null)
            {
                runModeSetter.IsRun = false;
            }

            OnFinish?.Invoke(this);
        }
    }

    /// <summary>Stops the run at once (a Sleep ends within its current second).</summary>
    public void Stop()
    {
        lock (_sync)
        {
            _cancellation?.Cancel();
        }

        _pause.IsPauseRequested = false;
    }

    /// <summary>Pauses the run before its next step.</summary>
    public void Pause()
    {
        _pause.IsPauseRequested = true;
    }

    public void Resume()
    {
        _pause.IsPauseRequested = false;
    }
}
