using System.Collections;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using NLog;
using VALVINOR.BaseActivities;
using VALVINOR.Collections;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Engine.AutoClose;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Engine.Enums;
using VALVINOR.Engine.Exceptions;
using VALVINOR.Engine.Helper;
using VALVINOR.Enums;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;
using VALVINOR.Properties;
using LogLevel = VALVINOR.Core.Base.LogLevel;

namespace VALVINOR.Engine;

/// <summary>
/// Runs one script: walks its enabled steps, computes each step's in-values into the activity,
/// calls Execute with the selected option, writes the out-values into the Context and follows the
/// ControlAction the activity's Next() returns. Nested scripts (ExecuteScript, parallel branches)
/// run in child runtimers that share the cancellation, the pause source and the log.
/// </summary>
internal class Runtimer
{
    /// <summary>
    /// How a block of steps ended.
    /// </summary>
    private enum Flow
    {
        Normal,
        BreakLoop,
        ContinueLoop,
        Return,
        ReturnFromContainer,
        Parent,
        SmoothStop,
        GoTo
    }

    /// <summary>
    /// A step failed; carries the exception info and the context as it was at the failure, so that
    /// a TryFix can resume at that step.
    /// </summary>
    private sealed class StepFailedException : Exception
    {
        public StepFailedException(ScriptExceptionInfo info, ExecutableStep step, Context snapshot)
            : base(info.Exception.Message, info.Exception)
        {
            Info = info;
            Step = step;
            Snapshot = snapshot;
        }

        public ScriptExceptionInfo Info { get; }
        public ExecutableStep Step { get; }
        public Context Snapshot { get; }
    }

    /// <summary>
    /// The stop signal of one parallel branch: BreakOtherBranch raises it softly (CheckStopSignal
    /// reports it), and the "until any is completed" activity also cancels the branch.
    /// </summary>
    internal sealed class BranchSignal
    {
        public volatile bool StopRequested;
        public Action? BreakOthers;
        public CancellationTokenSource Cancellation = new();
    }

    private static readonly Regex IdentifierRegex = new(@"^[A-Za-z_][A-Za-z0-9_]*$");

    private readonly Script _script;
    private readonly string? _scriptPath;
    private readonly string? _directory;
    private readonly CancellationToken _token;
    private readonly PauseTokenSource _pause;
    private readonly ObjectsToDisposeAfterWork _objectsToDispose = new();
    private readonly BranchSignal? _branch;
    private readonly IReadOnlyList<string> _namespaces;
    private readonly Dictionary<AbstractStep, string> _childScopes = new();

    /// <summary>The step the last jump taken goes to.</summary>
    private AbstractStep? _goToStep;

    internal Runtimer(Script script, Context context, string? scriptPath, string? directory,
        CancellationToken token, PauseTokenSource pause, BranchSignal? branch = null)
    {
        _script = script ?? throw new ArgumentNullException(nameof(script));
        Context = context ?? new Context();
        _scriptPath = scriptPath;
        _directory = directory;
        _token = token;
        _pause = pause;
        _branch = branch;
        _namespaces = Coder.DefaultNamespaces.Concat(script.Namespaces ?? Enumerable.Empty<string>()).Distinct().ToList();
    }

    internal Context Context { get; }

    /// <summary>True when the script ended through SmoothStop.</summary>
    internal bool SmoothStopped { get; private set; }

    /// <summary>The step whose error ended the run, if one did.</summary>
    internal ExecutableStep? FailedStep { get; private set; }

    internal event EventHandler<LogEventInfo>? OnLog;

    /// <summary>
    /// A step error; the args tell whether a TryCatch, TryFix or retry handled it.
    /// </summary>
    internal event Action<ScriptExceptionInfo, RuntimerScriptExceptionEvenArgs>? OnScriptException;

    /// <summary>Raised before each step runs; the sender is the step.</summary>
    internal event EventHandler<RuntimerCurrentStepEvenArgs>? OnCurrentStep;

    /// <summary>Raised when the run pauses at a step with a breakpoint; the sender is the step.</summary>
    internal event EventHandler<RuntimerCurrentStepEvenArgs>? OnBreakpoint;

    internal event EventHandler<RuntimerScriptEvenArgs>? OnScriptStarted;
    internal event EventHandler<RuntimerScriptEvenArgs>? OnScriptFinished;

    internal bool IsDetailLog { get; set; }

    /// <summary>
    /// Runs the script from its first step (or from <paramref name="startStep"/>). Step errors that
    /// nothing handles are thrown as they were raised; a Stop throws RobotCanceledException.
    /// The objects closed "after project" are handed to <paramref name="projectObjects"/> when
    /// given (a nested script), otherwise closed here.
    /// </summary>
    internal void Run(AbstractStep? startStep = null, ObjectsToDisposeAfterWork? projectObjects = null)
    {
        OnScriptStarted?.Invoke(this, new RuntimerScriptEvenArgs(_scriptPath, _script));
        try
        {
            InitializeContext();
            var root = _script.RootStep;
            root.Prepare();
            Flow flow;
            if (startStep is not null && startStep != root && root.IsAncestorOf(startStep))
            {
                var path = PathFrom(root, startStep);
                flow = RunBlock(root, path[0].Index, path.Skip(1).ToList());
            }
            else
            {
                flow = RunBlock(root, 0, null);
            }

            SmoothStopped = flow == Flow.SmoothStop;
            WriteBackParameters();
        }
        catch (StepFailedException ex)
        {
            FailedStep = ex.Step;
            RaiseScriptException(ex.Info, false);
            ExceptionDispatchInfo.Capture(ex.Info.Exception).Throw();
        }
        finally
        {
            _objectsToDispose.DisposeScriptsObjects();
            if (projectObjects is not null)
            {
                lock (projectObjects)
                {
                    projectObjects.AddRangeToCloseWhenFinishProject(_objectsToDispose.CloseWhenFinishProject);
                }
            }
            else
            {
                _objectsToDispose.DisposeAllObjects();
            }

            OnScriptFinished?.Invoke(this, new RuntimerScriptEvenArgs(_scriptPath, _script));
        }
    }

    #region Context

    /// <summary>
    /// Script parameters keep a value already in the context (arguments of a nested script);
    /// otherwise they take their value or default expression. Variables take their default
    /// expression, else their value.
    /// </summary>
    private void InitializeContext()
    {
        foreach (var parameter in _script.Params)
        {
            var existing = Context[parameter.Name];
            if (existing is not null)
            {
                existing.Type = parameter.Type ?? typeof(object);
                existing.Value = Coerce(existing.Value, existing.Type);
                existing.VariableType = DataElementType.Parameter;
                continue;
            }

            var value = parameter.Value;
            if (value is null && !string.IsNullOrWhiteSpace(parameter.DefaultValueExpression))
            {
                value = Coder.ExecuteExpression(parameter.DefaultValueExpression, _namespaces, Context, parameter.Type ?? typeof(object));
            }

            Context.Add(parameter.Name, LocalizedStrings.VariableScope_ScriptName, DataElementType.Parameter,
                parameter.Type ?? typeof(object), Coerce(value, parameter.Type));
        }

        foreach (var variable in _script.Variables)
        {
            if (Context[variable.Name] is not null)
            {
                continue;
            }

            var type = variable.Type ?? typeof(object);
            object? value = variable.Value;
            if (!string.IsNullOrWhiteSpace(variable.DefaultValueExpression))
            {
                value = Coder.ExecuteExpression(variable.DefaultValueExpression, _namespaces, Context, type);
            }
            else if (value is null && type.IsValueType)
            {
                value = Activator.CreateInstance(type);
            }

            Context.Add(variable.Name, LocalizedStrings.VariableScope_ScriptName, DataElementType.Variable, type, Coerce(value, type));
        }
    }

    /// <summary>
    /// Out-parameters: each script parameter takes the final value of its context entry.
    /// </summary>
    private void WriteBackParameters()
    {
        foreach (var parameter in _script.Params)
        {
            var variable = Context[parameter.Name];
            if (variable is not null)
            {
                parameter.Value = variable.Value;
            }
        }
    }

    private string ChildScope(AbstractStep step)
    {
        if (!_childScopes.TryGetValue(step, out var scope))
        {
            scope = string.Format(LocalizedStrings.VariableScope_ScopeNameFormat, step.Title, step.GlobalIndex);
            _childScopes[step] = scope;
        }

        return scope;
    }

    /// <summary>
    /// Removes the variables a step created for its children (OnlyForChild out-values).
    /// </summary>
    private void RemoveChildScope(ExecutableStep step)
    {
        if (!step.Properties.Any(p => p.IsOut && p.OnlyForChild))
        {
            return;
        }

        var scope = ChildScope(step);
        foreach (var variable in Context.Where(v => v.OnlyForChild && v.ScopeName == scope).ToList())
        {
            Context.Remove(variable);
        }
    }

    #endregion

    #region Blocks and steps

    private Flow RunBlock(AbstractStep parent, int start, IReadOnlyList<AbstractStep>? resume)
    {
        var childs = parent.Childs;
        for (var i = start; i < childs.Count; i++)
        {
            var flow = RunStep(childs[i], i == start ? resume : null);
            if (flow == Flow.GoTo && parent.IsAncestorOf(_goToStep!))
            {
                // A jump to a step in this block (or below it) goes on at that step.
                var path = PathFrom(parent, _goToStep!);
                start = path[0].Index;
                resume = path.Skip(1).ToList();
                i = start - 1;
                continue;
            }

            if (flow != Flow.Normal)
            {
                return flow;
            }
        }

        return Flow.Normal;
    }

    /// <summary>
    /// Runs one step and what its Next() asks for. With <paramref name="resume"/> (the path below
    /// this step down to the step to resume at), the step's own activity is not run again: the run
    /// goes straight into its children at that path, and loops go on from their current state.
    /// </summary>
    private Flow RunStep(AbstractStep abstractStep, IReadOnlyList<AbstractStep>? resume)
    {
        if (abstractStep is UnresolvedStep)
        {
            throw new InvalidOperationException($"The script '{_scriptPath}' holds a step whose activity is not in the catalogue.");
        }

        if (abstractStep is not ExecutableStep step || !step.EnableStatus)
        {
            return Flow.Normal;
        }

        var activity = step.Activity;
        try
        {
            switch (activity)
            {
                case TryFix:
                    return RunTryFix(step);
                case TryCatch:
                    return RunTryCatch(step, resume);
            }

            var skipInvoke = resume is { Count: > 0 };
            while (true)
            {
                var action = skipInvoke ? ControlAction.Default : InvokeAndNext(step);
                Flow flow;
                switch (action.ControlActionType)
                {
                    case ControlActionType.Default:
                        if (!step.HaveChilds && !activity.IsLoop)
                        {
                            return Flow.Normal;
                        }

                        flow = skipInvoke
                            ? RunBlock(step, resume![0].Index, resume.Skip(1).ToList())
                            : RunBlock(step, 0, null);
                        skipInvoke = false;
                        break;
                    case ControlActionType.Branch:
                        flow = RunBranch(step, action.BranchTypes, action.BranchData, -1);
                        break;
                    default:
                        flow = ToFlow(action);
                        break;
                }

                if (activity.IsLoop && action.ControlActionType == ControlActionType.Default)
                {
                    if (flow is Flow.Normal or Flow.ContinueLoop)
                    {
                        continue;
                    }

                    (activity as IResettableActivity)?.Reset();
                    return flow == Flow.BreakLoop ? Flow.Normal : flow;
                }

                return LeaveContainer(activity, flow);
            }
        }
        finally
        {
            RemoveChildScope(step);
        }
    }

    /// <summary>
    /// Runs the first child (after index <paramref name="after"/>) whose type is one of
    /// <paramref name="types"/>. A branch that answers Next or NextBranch hands over to the next
    /// matching sibling; one that answers Default runs its children and ends the container.
    /// </summary>
    private Flow RunBranch(AbstractStep container, Type[] types, object? branchData, int after,
        IReadOnlyList<AbstractStep>? resume = null)
    {
        var childs = container.Childs;
        for (var i = after + 1; i < childs.Count; i++)
        {
            if (childs[i] is not ExecutableStep branch || !branch.EnableStatus
                || !types.Any(t => t.IsInstanceOfType(branch.Activity)))
            {
                continue;
            }

            if (resume is { Count: > 1 } && resume[0] == branch)
            {
                var resumed = RunBlock(branch, resume[1].Index, resume.Skip(2).ToList());
                return LeaveContainer(branch.Activity, resumed);
            }

            branch.Activity.BranchData = branchData;
            var action = InvokeAndNext(branch);
            switch (action.ControlActionType)
            {
                case ControlActionType.Next:
                    continue;
                case ControlActionType.NextBranch:
                    types = action.BranchTypes;
                    branchData = action.BranchData;
                    continue;
                case ControlActionType.Default:
                    try
                    {
                        return LeaveContainer(branch.Activity, RunBlock(branch, 0, null));
                    }
                    finally
                    {
                        RemoveChildScope(branch);
                    }
                case ControlActionType.Branch:
                    return RunBranch(branch, action.BranchTypes, action.BranchData, -1);
                default:
                    return ToFlow(action);
            }
        }

        return Flow.Normal;
    }

    private static Flow LeaveContainer(Activity activity, Flow flow)
    {
        if (flow == Flow.Parent || (flow == Flow.ReturnFromContainer && activity is Container))
        {
            return Flow.Normal;
        }

        return flow;
    }

    private Flow ToFlow(ControlAction action)
    {
        switch (action.ControlActionType)
        {
            case ControlActionType.BreakLoop:
                return Flow.BreakLoop;
            case ControlActionType.ContinueLoop:
                return Flow.ContinueLoop;
            case ControlActionType.Return:
                return Flow.Return;
            case ControlActionType.ReturnFromContainer:
                return Flow.ReturnFromContainer;
            case ControlActionType.Parent:
                return Flow.Parent;
            case ControlActionType.SmoothStop:
                return Flow.SmoothStop;
            case ControlActionType.StepByID:
                return Flow.GoTo;
            case ControlActionType.BreakOtherBranch:
                _branch?.BreakOthers?.Invoke();
                return Flow.Normal;
            case ControlActionType.Exception:
                throw new InvalidOperationException("The step asked to raise an exception.");
            default:
                // Next and NextBranch outside a branch go on with the following step.
                return Flow.Normal;
        }
    }

    #endregion

    #region Try / Catch / Finally, TryFix / Fix

    private Flow RunTryCatch(ExecutableStep step, IReadOnlyList<AbstractStep>? resume)
    {
        var tryCatch = (TryCatch)step.Activity;
        Flow flow = Flow.Normal;
        ExceptionDispatchInfo? pending = null;
        Flow InvokeTryCatch()
        {
            var action = InvokeAndNext(step);
            return action.ControlActionType == ControlActionType.Branch
                ? RunBranch(step, action.BranchTypes, action.BranchData, -1)
                : ToFlow(action);
        }

        try
        {
            tryCatch.CurrentException = null;
            if (resume is { Count: > 0 })
            {
                flow = RunBranch(step, new[] { ((ExecutableStep)resume[0]).Activity.GetType() }, null, -1, resume);
            }
            else
            {
                flow = InvokeTryCatch();
            }
        }
        catch (StepFailedException failed)
        {
            RaiseScriptException(failed.Info, true);
            tryCatch.CurrentException = failed.Info;
            try
            {
                flow = InvokeTryCatch();
            }
            catch (StepFailedException ex)
            {
                pending = ExceptionDispatchInfo.Capture(ex);
            }
        }

        var finallyStep = step.Childs.OfType<ExecutableStep>()
            .FirstOrDefault(s => s.EnableStatus && s.Activity is Finally);
        if (finallyStep is not null)
        {
            var finallyFlow = RunStep(finallyStep, null);
            if (finallyFlow != Flow.Normal)
            {
                return finallyFlow;
            }
        }

        pending?.Throw();
        return flow;
    }

    /// <summary>
    /// The TryFix activity is run again after an error in its Try branch (it then answers its Fix
    /// branch) and after its Fix branch (it then answers StepByID, or its Try branch, or throws
    /// when its counter is spent). A Try branch that ends without error ends the block.
    /// </summary>
    private Flow RunTryFix(ExecutableStep step)
    {
        var tryFix = (TryFix)step.Activity;
        tryFix.CurrentException = null;
        var action = InvokeAndNext(step);
        while (true)
        {
            var isTry = action.ControlActionType == ControlActionType.StepByID
                        || (action.ControlActionType == ControlActionType.Branch && action.BranchTypes.Contains(typeof(Try)));
            Flow flow;
            try
            {
                switch (action.ControlActionType)
                {
                    case ControlActionType.Branch:
                        flow = RunBranch(step, action.BranchTypes, action.BranchData, -1);
                        break;
                    case ControlActionType.StepByID:
                        flow = ResumeAt(step, action);
                        break;
                    default:
                        return ToFlow(action);
                }
            }
            catch (StepFailedException failed) when (isTry)
            {
                RaiseScriptException(failed.Info, true);
                tryFix.CurrentException = failed.Info;
                tryFix.StepFixID = failed.Step.Id;
                tryFix.BranchRoots = PathFrom(step, failed.Step).Cast<ExecutableStep>().ToList();
                tryFix.FixedContext = failed.Snapshot;
                action = InvokeAndNext(step);
                continue;
            }

            if (flow != Flow.Normal || isTry)
            {
                return flow;
            }

            action = InvokeAndNext(step);
        }
    }

    /// <summary>
    /// StepByID of a TryFix: puts back the variables of the saved context that the failure
    /// unwound (values changed since, e.g. by the Fix, are kept), then runs the Try branch again
    /// from the failed step.
    /// </summary>
    private Flow ResumeAt(ExecutableStep tryFixStep, ControlAction action)
    {
        var path = action.BranchRoots?.Cast<AbstractStep>().ToList();
        if (path is null || path.Count == 0 || path[^1].Id != action.StepID)
        {
            return RunBranch(tryFixStep, new[] { typeof(Try) }, null, -1);
        }

        if (action.Context is not null)
        {
            foreach (var saved in action.Context)
            {
                if (Context[saved.Name] is null)
                {
                    Context.Add(saved.Clone());
                }
            }
        }

        return path.Count == 1
            ? RunStep(path[0], null)
            : RunBranch(tryFixStep, new[] { ((ExecutableStep)path[0]).Activity.GetType() }, null, -1, path);
    }

    private static AbstractStep? FindStep(AbstractStep parent, string id)
    {
        return parent.Childs.Select(child => child.Id == id ? child : FindStep(child, id)).FirstOrDefault(step => step is not null);
    }

    /// <summary>
    /// The steps from the child of <paramref name="ancestor"/> down to <paramref name="step"/>.
    /// </summary>
    private static List<AbstractStep> PathFrom(AbstractStep ancestor, AbstractStep step)
    {
        var path = new List<AbstractStep>();
        for (var s = step; s is not null && s != ancestor; s = s.Parent)
        {
            path.Insert(0, s);
        }

        return path;
    }

    #endregion

    #region One activity

    /// <summary>
    /// Pauses/stops as asked, computes the in-values, runs the activity (with the step's error
    /// handling), writes the out-values and returns what the activity's Next() says.
    /// </summary>
    private ControlAction InvokeAndNext(ExecutableStep step)
    {
        CheckPauseOrCancel(step);
        OnCurrentStep?.Invoke(step, new RuntimerCurrentStepEvenArgs());
        if (IsDetailLog)
        {
            Log(NLog.LogLevel.Debug, step.Title);
        }

        var attempts = step.ExceptionHandlingMode == ExceptionHandlingMode.Retry && step.AllowsExceptionHandling
            ? Math.Max(1, step.RetryCount)
            : 1;
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                Invoke(step);
                // A nested script that ended through SmoothStop stops this one too.
                var action = SmoothStopped ? ControlAction.SmoothStop : step.Activity.Next();
                if (action.ControlActionType == ControlActionType.StepByID && step.Activity is GoToBase)
                {
                    _goToStep = FindStep(_script.RootStep, action.StepID) ?? throw new InvalidOperationException(
                        $"The step '{step.Title}' goes to the step '{action.StepID}', which is not in the script.");
                }

                return action;
            }
            catch (Exception ex) when (!IsCancellation(ex) && ex is not StepFailedException)
            {
                var info = new ScriptExceptionInfo(Unwrap(ex), step, _scriptPath);
                if (attempt < attempts)
                {
                    RaiseScriptException(info, true);
                    continue;
                }

                throw new StepFailedException(info, step, new Context(Context, deepCopy: true));
            }
        }
    }

    private void Invoke(ExecutableStep step)
    {
        var activity = step.Activity;
        activity.Context = Context;
        activity.CancellationToken = _token;
        activity.PauseToken = _pause.Token;

        SetInValues(step);

        switch (activity)
        {
            case WriteLog writeLog:
                Log(ToNLogLevel(writeLog.Level), writeLog.Text);
                break;
            case CheckStopSignal checkStopSignal:
                checkStopSignal.NeedStop = _branch?.StopRequested ?? false;
                break;
            case ExecuteScript executeScript:
                RunNestedScript(executeScript, Context, _token, _branch);
                break;
            case ExecuteScriptsInParallelBase parallel:
                activity.Execute(step.SelectedOptionId);
                RunParallel(step, parallel);
                break;
            default:
                activity.Execute(step.SelectedOptionId);
                break;
        }

        _token.ThrowIfCancellationRequested();
        SetOutValues(step);
    }

    private static bool IsVisible(ExecutableStep step, Property property)
    {
        return property.Options.Length == 0 || !step.SelectedOptionId.HasValue
               || property.Options.Contains(step.SelectedOptionId.Value);
    }

    private void SetInValues(ExecutableStep step)
    {
        var activity = step.Activity;
        var type = activity.GetType();
        var expressions = new List<(string expression, Type? type)>();
        var targets = new List<PropertyInfo>();

        foreach (var propertyValue in step.PropertyValues)
        {
            var property = propertyValue.Property;
            if (property is null || !property.IsIn || !IsVisible(step, property))
            {
                continue;
            }

            var info = type.GetProperty(property.Name);
            if (info is null || !info.CanWrite)
            {
                continue;
            }

            switch (propertyValue.DataType)
            {
                case StepPropertyValueDataType.Expression:
                    if (!string.IsNullOrWhiteSpace(propertyValue.Expression))
                    {
                        expressions.Add((propertyValue.Expression, info.PropertyType));
                        targets.Add(info);
                    }
                    break;
                case StepPropertyValueDataType.Variable:
                    var name = propertyValue.Expression?.Trim();
                    if (!string.IsNullOrEmpty(name))
                    {
                        var variable = Context[name] ?? throw new InvalidOperationException(
                            $"Variable '{name}' is not declared.");
                        info.SetValue(activity, Coerce(variable.Value, info.PropertyType));
                    }
                    break;
                case StepPropertyValueDataType.XPath:
                    if (propertyValue.XPathSettings is not null)
                    {
                        info.SetValue(activity, Coerce(Coder.CalculateXPathSettings(propertyValue.XPathSettings, _namespaces, Context), info.PropertyType));
                    }
                    break;
                default:
                    info.SetValue(activity, Coerce(propertyValue.Value, info.PropertyType));
                    break;
            }
        }

        if (expressions.Count > 0)
        {
            var values = Coder.ExecuteExpressions(expressions, Context, _namespaces);
            for (var i = 0; i < values.Length; i++)
            {
                targets[i].SetValue(activity, Coerce(values[i], targets[i].PropertyType));
            }
        }

    }

    private void SetOutValues(ExecutableStep step)
    {
        var activity = step.Activity;
        var type = activity.GetType();
        foreach (var propertyValue in step.PropertyValues)
        {
            var property = propertyValue.Property;
            var target = propertyValue.Expression?.Trim();
            if (property is null || !property.IsOut || string.IsNullOrEmpty(target) || !IsVisible(step, property))
            {
                continue;
            }

            var info = type.GetProperty(property.Name);
            if (info is null || !info.CanRead)
            {
                continue;
            }

            var value = info.GetValue(activity);
            var variable = Context[target];
            if (variable is not null)
            {
                variable.Value = Coerce(value, variable.Type);
            }
            else if (property.OnlyForChild)
            {
                var variableType = info.PropertyType == typeof(object) && value is not null ? value.GetType() : info.PropertyType;
                Context[target, ChildScope(step), DataElementType.Variable, variableType, step.StepLevel + 1, true] = value;
            }
            else if (IdentifierRegex.IsMatch(target))
            {
                throw new InvalidOperationException($"Variable '{target}' is not declared.");
            }
            else
            {
                AssignToExpression(target, value);
            }
        }

        AddObjectsToClose(step, step.OutPropertyValues);
    }

    /// <summary>
    /// An out-value bound to an expression such as <c>list[0]</c> or <c>obj.Field</c>: the value
    /// is handed in through a temporary variable and assigned by compiled code.
    /// </summary>
    private void AssignToExpression(string target, object? value)
    {
        const string temp = "__outValue";
        Context.Add(temp, LocalizedStrings.VariableScope_ScriptName, DataElementType.Variable, value?.GetType() ?? typeof(object), value);
        try
        {
            Coder.ExecuteExpression($"{target} = {temp}", _namespaces, Context);
        }
        finally
        {
            Context.Remove(temp);
        }
    }

    private void AddObjectsToClose(ExecutableStep step, IEnumerable<StepPropertyValue> values)
    {
        if (step.AutoCloseMode is not (AutoCloseMode.AfterScript or AutoCloseMode.AfterProject))
        {
            return;
        }

        foreach (var propertyValue in values)
        {
            if (propertyValue.Property is { IsCanBeClosedAfterWork: true } property
                && step.Activity.GetType().GetProperty(property.Name)?.GetValue(step.Activity) is IDisposable disposable)
            {
                _objectsToDispose.AddObjectToClose(disposable, step.AutoCloseMode);
            }
        }
    }

    /// <summary>
    /// Fits a value to a declared type where a plain conversion exists (numbers, strings, enums);
    /// other values are handed on as they are.
    /// </summary>
    internal static object? Coerce(object? value, Type? type)
    {
        if (type is null || type == typeof(object))
        {
            return value;
        }

        if (value is null)
        {
            return type.IsValueType && Nullable.GetUnderlyingType(type) is null ? Activator.CreateInstance(type) : null;
        }

        if (type.IsInstanceOfType(value))
        {
            return value;
        }

        var target = Nullable.GetUnderlyingType(type) ?? type;
        try
        {
            if (target.IsEnum)
            {
                return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
            }

            if (target == typeof(string))
            {
                return value.ToString();
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
        }

        return value;
    }

    #endregion

    #region Nested scripts and parallel branches

    private string ResolvePath(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new PropertyException(nameof(ExecuteScript.FilePath), "The script file is not set.");
        }

        if (Path.IsPathRooted(filePath))
        {
            return filePath;
        }

        var baseDirectory = Path.GetDirectoryName(_scriptPath) is { Length: > 0 } dir ? dir : _directory;
        return Path.GetFullPath(Path.Combine(baseDirectory ?? Environment.CurrentDirectory, filePath));
    }

    /// <summary>
    /// Runs the script file of an ExecuteScript. Its arguments are computed in the caller's
    /// context and become the nested script's parameters; afterwards each argument whose
    /// expression is a caller variable receives the parameter's final value. Returns the nested
    /// context.
    /// </summary>
    private Context RunNestedScript(ExecuteScript activity, Context callerContext, CancellationToken token, BranchSignal? branch)
    {
        var path = ResolvePath(activity.FilePath);
        var script = new FileSaver(path).ReadScript(out var readException)
                     ?? throw new IOException($"Can't read the script file '{path}': {readException?.Message}", readException);

        var arguments = activity.Parameters ?? new ExpressionArguments();
        Context nestedContext;
        lock (callerContext)
        {
            Coder.CalculateExpressionArguments(arguments, _namespaces, callerContext);
            nestedContext = arguments.ToContext();
        }

        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        if (activity.Timeout > 0)
        {
            timeout.CancelAfter(TimeSpan.FromSeconds(activity.Timeout));
        }

        var nested = new Runtimer(script, nestedContext, path, _directory, timeout.Token, _pause, branch)
        {
            IsDetailLog = IsDetailLog
        };
        nested.OnLog += (sender, e) => OnLog?.Invoke(sender, e);
        nested.OnScriptException += (info, e) => { if (e.IsHandled) OnScriptException?.Invoke(info, e); };
        nested.OnCurrentStep += (sender, e) => OnCurrentStep?.Invoke(sender, e);
        nested.OnBreakpoint += (sender, e) => OnBreakpoint?.Invoke(sender, e);
        nested.OnScriptStarted += (sender, e) => OnScriptStarted?.Invoke(sender, e);
        nested.OnScriptFinished += (sender, e) => OnScriptFinished?.Invoke(sender, e);

        try
        {
            nested.Run(null, _objectsToDispose);
        }
        catch (Exception ex) when (IsCancellation(ex) && !token.IsCancellationRequested && timeout.IsCancellationRequested)
        {
            throw new TimeoutException(LocalizedStrings.ExecuteCSCode_Operation_Timeout);
        }

        lock (callerContext)
        {
            foreach (var argument in arguments)
            {
                var expression = argument.Expression?.Trim();
                if (expression is not null && IdentifierRegex.IsMatch(expression)
                    && callerContext[expression] is { } callerVariable
                    && nestedContext[argument.ArgumentName] is { } result)
                {
                    callerVariable.Value = Coerce(result.Value, callerVariable.Type);
                }
            }
        }

        if (nested.SmoothStopped)
        {
            SmoothStopped = true;
        }

        return nestedContext;
    }

    /// <summary>
    /// Each enabled ExecuteScript child runs as a branch on its own thread. The plain activity
    /// waits for all branches; the "until any is completed" one stops the others once the first
    /// ends. The first branch error is thrown after all branches ended.
    /// </summary>
    private void RunParallel(ExecutableStep step, ExecuteScriptsInParallelBase activity)
    {
        var branchSteps = step.Childs.OfType<ExecutableStep>()
            .Where(s => s.EnableStatus && s.Activity is ExecuteScript).ToList();
        var signals = branchSteps.Select(_ => new BranchSignal()).ToList();
        foreach (var signal in signals)
        {
            signal.BreakOthers = () =>
            {
                foreach (var other in signals.Where(o => o != signal))
                {
                    other.StopRequested = true;
                }
            };
        }

        var contexts = new Context?[branchSteps.Count];
        var tasks = new List<Task>();
        for (var i = 0; i < branchSteps.Count; i++)
        {
            var index = i;
            var branchStep = branchSteps[i];
            var signal = signals[i];
            var linked = CancellationTokenSource.CreateLinkedTokenSource(_token, signal.Cancellation.Token);
            tasks.Add(Task.Factory.StartNew(() =>
            {
                try
                {
                    CheckPauseOrCancel(branchStep);
                    var branchActivity = (ExecuteScript)branchStep.Activity;
                    branchActivity.Context = Context;
                    branchActivity.CancellationToken = linked.Token;
                    lock (Context)
                    {
                        SetInValues(branchStep);
                    }

                    contexts[index] = RunNestedScript(branchActivity, Context, linked.Token, signal);
                }
                catch (Exception ex) when (IsCancellation(ex) && signal.Cancellation.IsCancellationRequested && !_token.IsCancellationRequested)
                {
                    throw new BranchStoppedException();
                }
                finally
                {
                    linked.Dispose();
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default));
        }

        if (activity is ExecuteScriptsInParallelUntilAnyIsCompletedActivity && tasks.Count > 0)
        {
            var first = Task.WaitAny(tasks.ToArray());
            for (var i = 0; i < signals.Count; i++)
            {
                if (i != first)
                {
                    signals[i].StopRequested = true;
                    signals[i].Cancellation.Cancel();
                }
            }
        }

        try
        {
            Task.WaitAll(tasks.ToArray());
        }
        catch (AggregateException)
        {
        }

        _token.ThrowIfCancellationRequested();
        var error = tasks.Where(t => t.IsFaulted)
            .Select(t => t.Exception!.InnerException!)
            .FirstOrDefault(e => e is not BranchStoppedException);
        if (error is not null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }

        if (activity is ExecuteScriptsInParallelActivity all)
        {
            all.Snapshots = new ContextSnapshotCollection(contexts.Where(c => c is not null)!);
        }
    }

    #endregion

    #region Pause, stop, log, errors

    private void CheckPauseOrCancel(ExecutableStep step)
    {
        if (step.HaveBreakPoint)
        {
            _pause.IsPauseRequested = true;
            OnBreakpoint?.Invoke(step, new RuntimerCurrentStepEvenArgs());
        }

        if (_token.IsCancellationRequested)
        {
            throw new RobotCanceledException();
        }

        try
        {
            _pause.Token.WaitWhilePausedAsync().Wait(_token);
        }
        catch (OperationCanceledException)
        {
            throw new RobotCanceledException();
        }
    }

    internal static bool IsCancellation(Exception ex)
    {
        return ex is RobotCanceledException or OperationCanceledException or BranchStoppedException
               || (ex is AggregateException aggregate && aggregate.InnerExceptions.All(IsCancellation))
               || (ex is TargetInvocationException { InnerException: { } inner } && IsCancellation(inner));
    }

    private static Exception Unwrap(Exception ex)
    {
        while (ex is TargetInvocationException { InnerException: { } inner })
        {
            ex = inner;
        }

        return ex is AggregateException { InnerExceptions.Count: 1 } aggregate ? Unwrap(aggregate.InnerExceptions[0]) : ex;
    }

    private void RaiseScriptException(ScriptExceptionInfo info, bool handled)
    {
        OnScriptException?.Invoke(info, new RuntimerScriptExceptionEvenArgs(handled));
        if (handled && IsDetailLog)
        {
            Log(NLog.LogLevel.Warn, $"{info}: {info.Exception.GetFullMessage()}");
        }
    }

    private void Log(NLog.LogLevel level, string? message)
    {
        OnLog?.Invoke(this, new LogEventInfo(level, _script.Name ?? "Script", message ?? string.Empty));
    }

    private static NLog.LogLevel ToNLogLevel(LogLevel level)
    {
        return level.ToString() switch
        {
            "Trace" => NLog.LogLevel.Trace,
            "Debug" => NLog.LogLevel.Debug,
            "Warn" or "Warning" => NLog.LogLevel.Warn,
            "Error" => NLog.LogLevel.Error,
            "Fatal" => NLog.LogLevel.Fatal,
            _ => NLog.LogLevel.Info
        };
    }

    #endregion
}
