using VALVINOR.BaseActivities;
using VALVINOR.BaseActivities.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace Engine.Tests;

public class RunTests
{
    [Fact]
    public void LoopFor_from_1_to_10_sums_to_55()
    {
        var loop = Step<LoopFor>(("From", 1), ("To", 10), ("Index", "=i"))
            .With(Step<Assign>(("Value", "=s + i"), ("To", "=s")));
        var result = Run(Script(loop).Var("s", 0));

        Assert.Empty(result.Errors);
        Assert.Equal(55, result["s"]);
        Assert.Null(result.Manager.Context["i"]);
    }

    [Fact]
    public void Switch_picks_the_matching_case_and_falls_to_default()
    {
        Script Build(int x)
        {
            var @switch = Step<Switch>(("Expression", "=x"));
            var two = Step<Case>(("Value", "=2")).With(Step<Assign>(("Value", "=\"two\""), ("To", "=r")));
            var three = Step<Case>(("Value", "=3")).With(Step<Assign>(("Value", "=\"three\""), ("To", "=r")));
            @switch.Insert(0, new VALVINOR.Logic.AbstractStep[] { two, three });
            @switch.Child<DefaultCase>().Add(Step<Assign>(("Value", "=\"other\""), ("To", "=r")));
            return Script(@switch).Var("x", x).Var("r", "");
        }

        Assert.Equal("three", Run(Build(3))["r"]);
        Assert.Equal("other", Run(Build(7))["r"]);

        // A Contains case met again in a loop matches only the text that holds its value, not the number after it.
        var contains = Step<Case>(("Value", "=\"7\""), ("Operator", CaseOperator.Contains)).With(Step<Assign>(("Value", "=hits + 1"), ("To", "=hits")));
        var byText = Step<Switch>(("Expression", "=i == 1 ? (object)\"a7\" : 7"));
        byText.Insert(0, new VALVINOR.Logic.AbstractStep[] { contains });
        var loop = Step<LoopFor>(("From", 1), ("To", 2), ("Index", "=i")).With(byText);
        Assert.Equal(1, Run(Script(loop).Var("hits", 0))["hits"]);
    }

    [Fact]
    public void BreakLoop_and_ContinueLoop_act_on_the_inner_loop()
    {
        var inner = Step<LoopFor>(("From", 1), ("To", 5), ("Index", "=j")).With(
            Step<If>(("Condition", "=j == 2")).With(),
            Step<If>(("Condition", "=j == 4")).With(),
            Step<Assign>(("Value", "=c + 1"), ("To", "=c")));
        ((ExecutableStep)inner.Childs[0]).Child<IfTrue>().Add(Step<ContinueLoop>());
        ((ExecutableStep)inner.Childs[1]).Child<IfTrue>().Add(Step<BreakLoop>());
        var outer = Step<LoopFor>(("From", 1), ("To", 3), ("Index", "=i")).With(
            inner, Step<Assign>(("Value", "=d + 1"), ("To", "=d")));

        var result = Run(Script(outer).Var("c", 0).Var("d", 0));

        Assert.Empty(result.Errors);
        Assert.Equal(6, result["c"]); // j = 1 and 3 in each of the 3 passes
        Assert.Equal(3, result["d"]);
    }

    [Fact]
    public void WriteLog_lines_reach_OnLog_in_order_and_a_disabled_step_is_skipped()
    {
        var skipped = Step<WriteLog>(("Text", "=\"skipped\""));
        skipped.EnableStatus = false;
        var result = Run(Script(
            Step<WriteLog>(("Text", "=\"one \" + 1")),
            skipped,
            Step<WriteLog>(("Text", "two"))));

        Assert.Equal(new[] { "one 1", "two" }, result.Log);
    }

    [Fact]
    public void Return_ends_the_script_with_its_out_parameters_set()
    {
        var script = Script(
            Step<Assign>(("Value", "=n * 2"), ("To", "=result")),
            Step<Return>(),
            Step<Assign>(("Value", "=0"), ("To", "=result")))
            .Param("n", 21).Param("result", 0);

        var result = Run(script);

        Assert.Empty(result.Errors);
        Assert.Equal(42, script.Params.Single(p => p.Name == "result").Value);
        Assert.Equal(42, result["result"]);
    }

    [Fact]
    public void ConditionalGoTo_jumps_back_while_its_condition_holds_and_a_missing_target_is_an_error()
    {
        var count = Step<Assign>(("Value", "=c + 1"), ("To", "=c"));
        var result = Run(Script(count,
            Step<ConditionalGoTo>(("Condition", "=c < 5"), ("Target", count.Id)),
            Step<WriteLog>(("Text", "=\"count \" + c"))).Var("c", 0));

        Assert.Empty(result.Errors);
        Assert.Equal(new[] { "count 5" }, result.Log);

        var jump = Step<ConditionalGoTo>(("Condition", "=true"), ("Target", "no-such-step"));
        result = Run(Script(jump, Step<WriteLog>(("Text", "after"))));

        var error = Assert.Single(result.Errors);
        Assert.Same(jump, error.Step);
        Assert.Contains("no-such-step", error.Exception.Message);
        Assert.Empty(result.Log);
    }
}
