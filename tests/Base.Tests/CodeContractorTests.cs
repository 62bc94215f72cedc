using CodeContractor;
using CodeContractor.Completion;
using CodeContractor.Exceptions;
using CodeContractor.FeatureManagement;
using Xunit;

namespace Base.Tests;

public class CodeContractorTests
{
    [Fact]
    public void CompiledClassRunsAndGivesItsValue()
    {
        var instance = new CSExpressionExecutor().EvaluateCode(
            "using System.Linq; public class Script { public int Execute0() { return new[] { 1, 2, 3 }.Sum(); } }",
            "Script");

        Assert.Equal(6, instance.GetType().GetMethod("Execute0")!.Invoke(instance, null));
    }

    [Fact]
    public void ErrorGivesCompilationExceptionNamingTheLine()
    {
        var ex = Assert.Throws<CompilationException>(() => new CSExpressionExecutor().EvaluateCode(
            "public class Script {\npublic int Execute0() { return undefinedName; }\n}", "Script"));

        var error = Assert.Single(ex.Errors);
        Assert.Equal(2, error.Line);
        Assert.Equal("CS0103", error.Id);
    }

    [Fact]
    public void AnalyzeCodeReportsAMissingClass()
    {
        var executor = new CSExpressionExecutor();

        Assert.Empty(executor.AnalyzeCode("public class Script { }", "Script"));
        Assert.Single(executor.AnalyzeCode("public class Other { }", "Script"));
    }

    [Fact]
    public void CompletionOffersNowAfterDateTime()
    {
        var items = new RoslynCompletion().Complete("DateTime.", "DateTime.".Length, new[] { "System" });

        Assert.Contains(items, item => item.Text == "Now");
    }

    [Fact]
    public void ExpressionTypeOfNewListIsListOfInt()
    {
        var type = new RoslynCompletion().GetExpressionType(
            "using System.Collections.Generic; class Program { private void Main() { return new List<int>(); } }");

        Assert.Equal(typeof(List<int>), type);
    }

    [Fact]
    public void FeatureThatWasNotSetIsOff()
    {
        Assert.Null(Environment.GetEnvironmentVariable(RpaFeatureManager.EnvironmentVariable));
        Assert.False(RpaFeatureManager.IsEnabled(Features.use_vnc));
    }
}
