using System.Reactive;

namespace Studio.Project.Helpers;

/// <summary>Tells when the clipboard's content changed.</summary>
public interface IClipboardListener
{
    IObservable<Unit> ClipboardUpdated { get; }
}

/// <summary>The Studio's own clipboard formats.</summary>
public static class DataFormats
{
    public const string ScriptParameters = "Studio.ScriptParameters";
    public const string ScriptVariables = "Studio.ScriptVariables";
    public const string CopyStepFormat = "Studio.CopyStep";
}
