using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using VALVINOR.Logic.Params;
using VALVINOR.Logic.Savers;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace Engine.Tests;

public class NestedScriptTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("valvrun").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Save(string name, Script script)
    {
        var path = Path.Combine(_dir, name);
        new FileSaver(path).SaveScript(script);
        return path;
    }

    private static ExecutableStep Call(string path, params (string name, Type type, string expression)[] arguments)
    {
        var parameters = new ExpressionArguments(arguments.Select(a =>
            new ArgumentItem { ArgumentName = a.name, Type = a.type.FullName, Expression = a.expression }));
        return Step<ExecuteScript>(("FilePath", path), ("Parameters", parameters));
    }

    [Fact]
    public void A_nested_script_gets_an_argument_and_returns_a_result()
    {
        var nested = Save("double.evvivio", Script(Step<Assign>(("Value", "=n * 2"), ("To", "=result")))
            .Param("n", 0).Param("result", 0));

        var result = Run(Script(Call(nested, ("n", typeof(int), "x + 1"), ("result", typeof(int), "doubled")))
            .Var("x", 4).Var("doubled", 0));

        Assert.Empty(result.Errors);
        Assert.Equal(10, result["doubled"]);
    }

    [Fact]
    public void Two_parallel_branches_finish_and_BreakOtherBranch_stops_the_other()
    {
        var breaker = Save("breaker.evvivio", Script(
            Step<Sleep>(("Count", 300)).Option(1),
            Step<BreakOtherBranch>()));
        var waiter = Step<LoopWhile>(("Condition", "=!stop")).With(
            Step<CheckStopSignal>(("NeedStop", "=stop")),
            Step<Sleep>(("Count", 50)).Option(1));
        var waiting = Script(waiter);
        waiting.Variables.Add(new Variable { Name = "stop", Type = typeof(bool), DefaultValueExpression = "false" });
        var waitingPath = Save("waiter.evvivio", waiting);

        var parallel = Step<ExecuteScriptsInParallelActivity>(("Snapshots", "=snapshots")).With(
            Call(breaker), Call(waitingPath));
        var result = Run(Script(parallel, Step<WriteLog>(("Text", "both ended")))
            .Var<VALVINOR.Collections.ContextSnapshotCollection?>("snapshots", null));

        Assert.Empty(result.Errors);
        Assert.Equal(new[] { "both ended" }, result.Log);
        var snapshots = (System.Collections.ICollection)result["snapshots"]!;
        Assert.Equal(2, snapshots.Count);
    }
}
