using System.Reflection;
using System.Runtime.ExceptionServices;
using ObsaNex.Assemblies;
using Splat;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Logic;

namespace Activities.Tests;

/// <summary>One step of a test script: an activity (by full name), its option, and its values.</summary>
internal sealed class Step
{
    public Step(string activity, int? option = null)
    {
        Activity = activity;
        Option = option;
    }

    public string Activity { get; }
    public int? Option { get; }
    public List<(string Property, object Value)> Values { get; } = new();
    public List<(string Property, string Expression)> Expressions { get; } = new();
    public List<(string Property, string Variable)> Outs { get; } = new();

    public Step Set(string property, object value) { Values.Add((property, value)); return this; }

    public Step Expr(string property, string expression) { Expressions.Add((property, expression)); return this; }

    /// <summary>Binds an out-value to a script variable of the property's type.</summary>
    public Step Out(string property, string variable) { Outs.Add((property, variable)); return this; }
}

/// <summary>
/// Builds a script from steps and runs it with the engine's ExecutionManager, which loads the
/// packs (Activities.*.dll beside VALVINOR.dll). A step error is thrown again as the activity threw it.
/// </summary>
internal static class ScriptRun
{
    private static readonly Lazy<bool> Catalogue = new(() =>
    {
        // What a host does at start: register the assembly loader, then load the activity catalogue.
        if (Locator.Current.GetService<IAssemblyLoadContextService>() is null)
            Locator.CurrentMutable.RegisterConstant<IAssemblyLoadContextService>(new AssemblyLoadContextService());
        ActivityManager.Reload();
        return true;
    });

    public static Dictionary<string, object?> Run(params Step[] steps)
    {
        _ = Catalogue.Value;
        var script = new Script();
        foreach (var step in steps)
        {
            var scriptStep = StepFactory.Create(step.Activity);
            if (step.Option.HasValue)
                scriptStep.SetOption(step.Option.Value);
            foreach (var (property, value) in step.Values)
                scriptStep.SetPropertyValue(property, value);
            foreach (var (property, expression) in step.Expressions)
                scriptStep.SetPropertyExpression(property, expression);
            foreach (var (property, variable) in step.Outs)
            {
                scriptStep.SetPropertyExpression(property, variable);
                var type = ((ExecutableStep)scriptStep).ActivityType.GetProperty(property)!.PropertyType;
                script.Variables.Add(new VALVINOR.Logic.Params.Variable { Name = variable, Type = type });
            }
            script.RootStep.Add(scriptStep);
        }
        return Run(script);
    }

    /// <summary>Runs a script; its log lines go to log when one is given.</summary>
    public static Dictionary<string, object?> Run(Script script, List<string>? log = null)
    {
        _ = Catalogue.Value;
        var manager = new ExecutionManager();
        Exception? error = null;
        manager.OnScriptException += info => error = info.Exception;
        manager.OnRuntimeException += info => error = info.Exception;
        manager.OnLog += (_, e) => log?.Add(e.FormattedMessage);
        manager.StartAsync(script).GetAwaiter().GetResult();
        if (error != null)
        {
            while (error is TargetInvocationException { InnerException: { } inner })
                error = inner;
            ExceptionDispatchInfo.Throw(error);
        }
        return manager.Context.ToDictionary(v => v.Name, v => v.Value);
    }
}
