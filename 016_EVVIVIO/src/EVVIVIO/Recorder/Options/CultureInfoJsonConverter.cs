/*
 * Converts CultureInfo values to and from JSON strings that hold the culture name.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Recorder.Options;

internal sealed class CultureInfoJsonConverter : JsonConverter<CultureInfo>
{
    public override CultureInfo Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var dataString = reader.GetString();
        // A JSON null yields null despite the non-nullable return type, and an unknown culture
        // name makes the CultureInfo constructor throw.
        return dataString == null ? null! : new CultureInfo(dataString);
    }

    public override void Write(Utf8JsonWriter writer, CultureInfo value, JsonSerializerOptions options) => writer.WriteStringValue(value?.Name);
}
