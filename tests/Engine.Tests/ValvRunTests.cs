using System.Diagnostics;
using Xunit;

namespace Engine.Tests;

/// <summary>The engine's example program, run from its build folder as the README runs it.</summary>
public class ValvRunTests
{
    private static (int code, string output, string error) ValvRun(params string[] args)
    {
        // tests/Engine.Tests/bin/<configuration>/<framework>/ -> examples/ValvRun/bin/<configuration>/<framework>/
        var output = new DirectoryInfo(AppContext.BaseDirectory);
        var folder = Path.Combine(output.FullName, "../../../../../examples/ValvRun/bin", output.Parent!.Name, output.Name);
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(folder, "ValvRun.dll"));
        info.ArgumentList.Add(Path.Combine(folder, "samples/jumps.evvivio"));
        foreach (var arg in args) info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        var stdout = process.StandardOutput.ReadToEndAsync();
        var stderr = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, stdout.Result, stderr);
    }

    [Fact]
    public void A_parameter_given_as_json_runs_the_script()
    {
        var (code, output, _) = ValvRun("{\"n\":3}");

        Assert.Equal(0, code);
        Assert.Contains("[Info] done after 3", output);
        Assert.Contains("count=3", output);
    }

    [Fact]
    public void A_value_that_does_not_fit_the_parameter_type_is_refused_with_one_line()
    {
        var (code, output, error) = ValvRun("{\"n\":3.5}");

        Assert.Equal(2, code);
        Assert.Equal("", output);
        Assert.StartsWith("bad parameters {\"n\":3.5}: 'n'", Assert.Single(error.Trim().Split('\n')));
    }
}
