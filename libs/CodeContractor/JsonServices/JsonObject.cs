namespace CodeContractor.JsonServices;

/// <summary>
/// A JSON object received as text (the web host's reply); ToString gives the text back.
/// </summary>
public class JsonObject
{
    private readonly string _json;

    public JsonObject(string json)
    {
        _json = json;
    }

    public override string ToString() => _json;
}
