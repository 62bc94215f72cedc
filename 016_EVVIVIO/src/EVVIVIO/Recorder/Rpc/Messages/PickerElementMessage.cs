using VALVINOR.XPath;

using System.Text.Json.Serialization;

namespace EVVIVIO.Recorder.Rpc.Messages;

/// <summary>
/// Picker element message.
/// </summary>
public sealed class PickerElementMessage
{
    /// <summary>
    /// Gets the XPath settings.
    /// </summary>
    [JsonConverter(typeof(XPathSettingsJsonConverter))]
    public required XPathSettings XPathSettings { get; init; }
}
