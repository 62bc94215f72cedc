using System.Reactive;
using ReactiveUI;

namespace Studio.Interactions;

/// <summary>
/// Messages and confirmations that view models raise; App shows them over the main window. The
/// confirmations answer Yes, No and Cancel as true, false and null.
/// </summary>
public static class MessageInteractions
{
    public static Interaction<string, Unit> Information { get; } = new();

    public static Interaction<Exception, Unit> Error { get; } = new();

    public static Interaction<string, Unit> UnhandledObservableError { get; } = new();

    public static Interaction<Exception, Unit> FileSaveError { get; } = new();

    public static Interaction<Exception, Unit> MasterBackgroundConnectionError { get; } = new();

    public static Interaction<Exception, Unit> MasterProjectUploadError { get; } = new();

    public static Interaction<Exception, Unit> MasterProjectGetInfoError { get; } = new();

    public static Interaction<Exception, Unit> CompetitiveLicenseError { get; } = new();

    public static Interaction<Unit, bool?> ConfirmSaveProjectChanges { get; } = new();

    /// <summary>Input: the error a run paused on; output: true to go on with the run, false to stop it.</summary>
    public static Interaction<string, bool> ConfirmContinueAfterScriptException { get; } = new();

    /// <summary>Input: the temporary file found beside a file being opened.</summary>
    public static Interaction<string, bool?> ConfirmOpeningTemporaryFile { get; } = new();

    public static Interaction<IEnumerable<string>, bool?> ConfirmOpeningTemporaryFiles { get; } = new();
}
