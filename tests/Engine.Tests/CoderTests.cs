using CodeContractor.Exceptions;
using VALVINOR.Engine;
using VALVINOR.Engine.Enums;
using Xunit;

namespace Engine.Tests;

public class CoderTests
{
    private static readonly IEnumerable<string> Namespaces = Coder.DefaultNamespaces;

    [Fact]
    public void An_expression_gives_its_value()
    {
        Assert.Equal(3, Coder.ExecuteExpression("1+2", Namespaces, null, typeof(int)));
    }

    [Fact]
    public void An_assignment_writes_the_new_value_back_to_the_context()
    {
        var context = new Context();
        context.Add("x", "Script", DataElementType.Variable, typeof(int), 1);

        Coder.ExecuteExpression("x = x + 1", Namespaces, context);

        Assert.Equal(2, context["x"]!.Value);
    }

    [Fact]
    public void A_syntax_error_comes_back_as_a_compilation_error()
    {
        var error = Assert.Throws<CompilationException>(() => Coder.ExecuteExpression("1 +* 2", Namespaces, null, typeof(int)));
        Assert.NotEmpty(error.Errors);
    }

    [Fact]
    public void Completion_after_DateTime_dot_offers_Now()
    {
        var items = Coder.GetComplitionList("DateTime.", "DateTime.".Length, new Context(), Namespaces);
        Assert.Contains(items, item => item.Text == "Now");
    }

    [Fact]
    public async Task The_overloads_of_Math_Max_are_listed()
    {
        var overloads = await Coder.GetMethodOverloadsAsync("Math.Max(", "Math.Max(".Length, new Context(), Namespaces);
        Assert.True(overloads.Count > 1);
        Assert.All(overloads, overload => Assert.Equal("Max", overload.Name));
    }

    [Fact]
    public void The_element_type_of_a_loop_over_a_list_is_its_item_type()
    {
        Assert.Equal(typeof(int), Coder.GetExpressionType("new List<int>()", new Context(), Namespaces, isLoop: true));
    }
}
