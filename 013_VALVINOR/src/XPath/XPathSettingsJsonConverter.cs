using System.Text.Json;
using System.Text.Json.Serialization;
using VALVINOR.XPath.Enums;

namespace VALVINOR.XPath
{
    /// <summary>
    /// System.Text.Json form of XPathSettings: the nodes with their attributes and the screenshot.
    /// </summary>
    public class XPathSettingsJsonConverter : JsonConverter<XPathSettings>
    {
        private sealed record AttributeData(string Name, string Value, XPathAttributeOperator Operator, bool IsEnabled, bool IsCSharpExpression);

        private sealed record NodeData(string Name, bool IsEnabled, List<AttributeData> Attributes);

        private sealed record SettingsData(List<NodeData> Nodes, string? ScreenShotBase64);

        public override XPathSettings? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var data = JsonSerializer.Deserialize<SettingsData>(ref reader);
            if (data is null)
                return null;

            var settings = new XPathSettings((data.Nodes ?? new()).Select(node =>
                new XPathNode(node.Name, (node.Attributes ?? new()).Select(attribute =>
                    new XPathAttribute(attribute.Name, attribute.Value, attribute.Operator)
                    {
                        IsEnabled = attribute.IsEnabled,
                        IsCSharpExpression = attribute.IsCSharpExpression
                    }))
                {
                    IsEnabled = node.IsEnabled
                }));
            settings.SetScreenShotBase64(data.ScreenShotBase64);
            return settings;
        }

        public override void Write(Utf8JsonWriter writer, XPathSettings value, JsonSerializerOptions options)
        {
            var data = new SettingsData(
                value.Nodes.Select(node => new NodeData(node.Name, node.IsEnabled,
                    node.Attributes.Select(attribute => new AttributeData(attribute.Name, attribute.Value, attribute.Operator,
                        attribute.IsEnabled, attribute.IsCSharpExpression)).ToList())).ToList(),
                value.ScreenShotBase64);
            JsonSerializer.Serialize(writer, data);
        }
    }
}
