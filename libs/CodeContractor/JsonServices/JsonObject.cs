using System.Text.Json;

namespace CodeContractor.JsonServices;

/// <summary>
/// A JSON object received as text; the text is checked to be a JSON object when it is made.
/// </summary>
public class JsonObject
{
    private readonly string _json;

    /// <exception cref="JsonException">The text is not a JSON object.</exception>
    public JsonObject(string json)
    {
        using var document = JsonDocument.Parse(json);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new JsonException("The text is not a JSON object.");
        }

        _json = json;
    }

    public override string ToString() => _json;
}
