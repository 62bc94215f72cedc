namespace PluginInstaller.InstallableExtension;

/// <summary>
///     The outcome of one install: whether the extension is installed, and the message box's text.
/// </summary>
public record InstallationResult(bool IsInstalled, string? Message, string? Caption);
