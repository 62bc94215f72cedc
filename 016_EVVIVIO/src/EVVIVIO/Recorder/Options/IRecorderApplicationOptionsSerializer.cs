using System.Diagnostics.CodeAnalysis;

namespace EVVIVIO.Recorder.Options;

/// <summary>
/// Turns <see cref="RecorderApplicationOptions"/> into text, such as a command-line argument, and back.
/// </summary>
public interface IRecorderApplicationOptionsSerializer
{
    string Serialize(RecorderApplicationOptions options);

    RecorderApplicationOptions Deserialize([StringSyntax(StringSyntaxAttribute.Json)] ReadOnlySpan<char> serializedValue);
}
