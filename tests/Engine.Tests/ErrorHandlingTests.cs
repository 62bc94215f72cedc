using System.Diagnostics;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Enums;
using VALVINOR.Logic;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace Engine.Tests;

public class ErrorHandlingTests
{
    [Fact]
    public void An_exception_in_Try_is_caught_by_Catch_and_Finally_runs()
    {
        var tryCatch = Step<TryCatch>();
        tryCatch.Child<Try>().Add(new AbstractStep[]
        {
            Step<ThrowException>(("Text", "boom")),
            Step<Assign>(("Value", "=1"), ("To", "=after"))
        });
        tryCatch.Child<Catch>().SetPropertyExpression("Message", "message");
        tryCatch.Child<Finally>().Add(Step<Assign>(("Value", "=true"), ("To", "=finallyRan")));

        var result = Run(Script(tryCatch).Var("message", "").Var("after", 0).Var("finallyRan", false));

        Assert.Empty(result.Errors);
        Assert.Equal("boom", result["message"]);
        Assert.Equal(0, result["after"]);
        Assert.Equal(true, result["finallyRan"]);
    }

    [Fact]
    public void A_step_in_retry_mode_runs_the_given_number_of_times_before_the_error_goes_on()
    {
        var failing = Step<ExecuteCSCode>(("CSCode", "calls.Add(1); throw new Exception(\"still failing\");"));
        failing.ExceptionHandlingMode = ExceptionHandlingMode.Retry;
        failing.RetryCount = 3;

        var result = Run(Script(failing, Step<WriteLog>(("Text", "not reached"))).Var("calls", new List<int>()));

        Assert.Equal(3, ((List<int>)result["calls"]!).Count);
        Assert.Equal("still failing", Assert.Single(result.Errors).Exception.Message);
        Assert.Empty(result.Log);
    }

    [Fact]
    public void TryFix_runs_its_Fix_and_repeats_the_failed_step()
    {
        var tryFix = Step<TryFix>(("Counter", 3));
        tryFix.Child<Try>().Add(new AbstractStep[]
        {
            Step<Assign>(("Value", "=tries + 1"), ("To", "=tries")),
            Step<ExecuteCSCode>(("CSCode", "if (!repaired) throw new Exception(\"broken\");")),
            Step<Assign>(("Value", "=true"), ("To", "=done"))
        });
        tryFix.Child<Fix>().Add(Step<Assign>(("Value", "=true"), ("To", "=repaired")));

        var result = Run(Script(tryFix).Var("tries", 0).Var("repaired", false).Var("done", false));

        Assert.Empty(result.Errors);
        Assert.Equal(true, result["done"]);
        Assert.Equal(1, result["tries"]); // resumed at the failed step, not at the Try's start
    }

    [Fact]
    public void ThrowException_raises_OnScriptException_with_its_message()
    {
        var result = Run(Script(Step<ThrowException>(("Text", "=\"bad \" + n")), Step<WriteLog>(("Text", "after"))).Var("n", 7));

        var error = Assert.Single(result.Errors);
        Assert.Equal("bad 7", error.Exception.Message);
        Assert.IsType<ExecutableStep>(error.Step);
        Assert.Empty(result.Log);
    }

    [Fact]
    public void A_CSharp_code_step_with_imports_changes_a_variable()
    {
        var code = Step<ExecuteCSCode>(("CSCode", "~System.Text;\nvar sb = new StringBuilder(); sb.Append(x * 2); text = sb.ToString();"));

        var result = Run(Script(code).Var("x", 21).Var("text", ""));

        Assert.Empty(result.Errors);
        Assert.Equal("42", result["text"]);

        // With a timeout the code runs on its own task, and its exception is still the step's error.
        var failing = Run(Script(Step<ExecuteCSCode>(("CSCode", "throw new Exception(\"boom\");"), ("Timeout", 5))));
        Assert.Equal("boom", Assert.Single(failing.Errors).Exception.Message);
    }

    [Fact]
    public void Stop_during_a_long_Sleep_ends_the_run_promptly()
    {
        var sleep = Step<Sleep>(("Count", 60)).Option(0);
        var result = Prepare();
        var watch = Stopwatch.StartNew();
        var run = result.Manager.StartAsync(Script(sleep, Step<WriteLog>(("Text", "after"))));
        Thread.Sleep(300);
        result.Manager.Stop();

        Assert.True(run.Wait(TimeSpan.FromSeconds(5)));
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        Assert.Empty(result.Log);
        Assert.Empty(result.Errors);
    }

    [Fact]
    public void A_breakpoint_pauses_before_its_step_and_resume_continues()
    {
        var second = Step<WriteLog>(("Text", "two"));
        second.HaveBreakPoint = true;
        var result = Prepare();
        using var paused = new ManualResetEventSlim();
        result.Manager.OnBreakpoint += _ => paused.Set();

        var run = result.Manager.StartAsync(Script(Step<WriteLog>(("Text", "one")), second));

        Assert.True(paused.Wait(TimeSpan.FromSeconds(30)));
        Thread.Sleep(200);
        Assert.Equal(new[] { "one" }, result.Log);
        Assert.True(result.Manager.IsPaused);
        result.Manager.Resume();
        Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(new[] { "one", "two" }, result.Log);
    }
}
