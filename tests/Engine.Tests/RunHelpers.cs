using NLog;
using ObsaNex.Assemblies;
using Splat;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Logic;
using VALVINOR.Logic.Params;
using Xunit;

namespace Engine.Tests;

/// <summary>
/// Builds scripts in code and runs them through ExecutionManager.
/// </summary>
internal static class RunHelpers
{
    private static readonly object Sync = new();
    private static bool _loaded;

    public static void EnsureCatalogue()
    {
        lock (Sync)
        {
            if (_loaded) return;
            if (Locator.Current.GetService<IAssemblyLoadContextService>() is null)
            {
                Locator.CurrentMutable.RegisterConstant<IAssemblyLoadContextService>(new AssemblyLoadContextService());
            }

            ActivityManager.Reload();
            _loaded = true;
        }
    }

    public static ExecutableStep Step<T>(params (string name, object value)[] values) where T : Activity
    {
        EnsureCatalogue();
        var step = (ExecutableStep)StepFactory.Create(typeof(T));
        foreach (var (name, value) in values)
        {
            if (value is string text && text.StartsWith('='))
                step.SetPropertyExpression(name, text[1..]);
            else
                step.SetPropertyValue(name, value);
        }

        return step;
    }

    public static ExecutableStep With(this ExecutableStep step, params AbstractStep[] childs)
    {
        step.Add(childs);
        return step;
    }

    public static ExecutableStep Option(this ExecutableStep step, int optionId)
    {
        step.SetOption(optionId);
        return step;
    }

    /// <summary>The first child of the given activity type (If's IfTrue, TryCatch's Catch, ...).</summary>
    public static ExecutableStep Child<T>(this ExecutableStep step) where T : Activity
    {
        return step.Childs.OfType<ExecutableStep>().First(s => s.ActivityType == typeof(T));
    }

    public static Script Script(params AbstractStep[] steps)
    {
        EnsureCatalogue();
        var script = new Script();
        script.RootStep.Add(steps);
        return script;
    }

    public static Script Var<T>(this Script script, string name, T value)
    {
        script.Variables.Add(new Variable { Name = name, Type = typeof(T), Value = value });
        return script;
    }

    public static Script Param<T>(this Script script, string name, T value)
    {
        script.Params.Add(new Parameter { Name = name, Type = typeof(T), Value = value });
        return script;
    }

    public sealed class RunResult
    {
        public ExecutionManager Manager { get; } = new();
        public List<string> Log { get; } = new();
        public List<ScriptExceptionInfo> Errors { get; } = new();
        public object? this[string name] => Manager.Context[name]?.Value;
    }

    public static RunResult Prepare()
    {
        var result = new RunResult();
        result.Manager.OnLog += (_, e) => { lock (result.Log) result.Log.Add(e.FormattedMessage); };
        result.Manager.OnScriptException += info => result.Errors.Add(info);
        result.Manager.OnRuntimeException += info => result.Errors.Add(info);
        return result;
    }

    public static RunResult Run(Script script, bool detailLog = false)
    {
        var result = Prepare();
        // A loaded machine compiles slowly: the first run of a test process has taken up to a minute.
        Assert.True(result.Manager.StartAsync(script, null, null, detailLog).Wait(TimeSpan.FromMinutes(5)), "the run did not end");
        return result;
    }
}
