using System.Reactive;
using ReactiveUI;

namespace Studio.Interactions;

/// <summary>
/// Clipboard and process requests from view models; App handles them.
/// </summary>
public static class SystemInteractions
{
    /// <summary>Puts the text on the clipboard.</summary>
    public static Interaction<string, Unit> CopyText { get; } = new();

    /// <summary>Whether the clipboard holds data of the given format.</summary>
    public static Interaction<string, bool> ClipboardContainsData { get; } = new();

    /// <summary>The clipboard's data of the given format, or null.</summary>
    public static Interaction<string, object> GetClipboardData { get; } = new();

    public static Interaction<Unit, string> GetClipboardText { get; } = new();

    /// <summary>Puts data on the clipboard under a format key.</summary>
    public static Interaction<(string key, object data), Unit> SetClipboardData { get; } = new();

    /// <summary>Starts another Studio process that opens the given file.</summary>
    public static Interaction<string, Unit> OpenInNewStudioWindow { get; } = new();
}
