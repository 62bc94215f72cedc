using VALVINOR.Engine;
using VALVINOR.XPath;
using VALVINOR.XPath.Enums;
using Xunit;

namespace Engine.Tests;

public class XPathTests
{
    [Fact]
    public void A_path_parses_into_nodes_and_attributes_and_renders_back()
    {
        const string path = "/app[@Name='a']/button[@Index='2' and contains(@Text,\"it's\")]";

        var settings = XPathSettings.TryParse(path, out var error);

        Assert.Null(error);
        Assert.Equal(new[] { "app", "button" }, settings!.Nodes.Select(node => node.Name));
        var text = settings.Nodes[1].Attributes[1];
        Assert.Equal(("Text", "it's", XPathAttributeOperator.Contains), (text.Name, text.Value, text.Operator));
        Assert.Equal(path, settings.XPath);

        settings.Nodes[0].IsEnabled = false;
        Assert.Equal("//button[@Index='2' and contains(@Text,\"it's\")]", settings.XPath);
    }

    [Fact]
    public void A_path_that_is_not_absolute_gives_an_error()
    {
        Assert.Null(XPathSettings.TryParse("app[@Name='a']", out var error));
        Assert.NotNull(error);
    }

    [Fact]
    public void An_attribute_given_as_a_CSharp_expression_is_computed()
    {
        var settings = XPathSettings.TryParse("/app/button[@Index='1 + 1']", out _)!;
        settings.Nodes[1].Attributes[0].IsCSharpExpression = true;

        var computed = Coder.CalculateXPathSettings(settings, Coder.DefaultNamespaces);

        Assert.Equal("/app/button[@Index='2']", computed.XPath);
        Assert.Equal("1 + 1", settings.Nodes[1].Attributes[0].Value);
    }
}
