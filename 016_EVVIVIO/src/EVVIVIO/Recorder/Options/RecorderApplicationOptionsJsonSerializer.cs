using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Recorder.Options;

/// <summary>
/// Provides a JSON serializer for <see cref="RecorderApplicationOptions"/> instances.
/// </summary>
public sealed class RecorderApplicationOptionsJsonSerializer : IRecorderApplicationOptionsSerializer
{
    /// <summary>
    /// Names are camel-cased and nothing is skipped, so a null UiCultureOverride is written as a
    /// JSON null. Reading is case-sensitive by default, so input must use camelCase names as well.
    /// </summary>
    private readonly JsonSerializerOptions _serializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never
    };

    /// <summary>
    /// Serializes the <see cref="RecorderApplicationOptions"/> instance.
    /// </summary>
    /// <param name="options">The instance.</param>
    /// <exception cref="System.ArgumentNullException">options.</exception>
    public string Serialize(RecorderApplicationOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        return JsonSerializer.Serialize(options, _serializerOptions);
    }

    /// <summary>
    /// Deserializes the <see cref="RecorderApplicationOptions"/> instance.
    /// </summary>
    /// <param name="serializedValue">The serialized value.</param>
    public RecorderApplicationOptions Deserialize([StringSyntax(StringSyntaxAttribute.Json)] ReadOnlySpan<char> serializedValue)
    {
        // Empty input throws ArgumentException before any parsing. The literal JSON null would
        // still come back as null, despite the null-forgiving operator.
        return serializedValue.IsEmpty
            ? throw new ArgumentException(default, nameof(serializedValue))
            : JsonSerializer.Deserialize<RecorderApplicationOptions>(serializedValue, _serializerOptions)!;
    }
}
