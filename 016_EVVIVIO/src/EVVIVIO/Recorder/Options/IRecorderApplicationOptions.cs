using System.Globalization;
using VALVINOR.Recorder;

namespace EVVIVIO.Recorder.Options;

/// <summary>
/// The options the recorder application starts with.
/// </summary>
public interface IRecorderApplicationOptions
{
    /// <summary>
    /// Gets what the application starts as.
    /// </summary>
    AppRunMode StartupAppMode { get; }

    /// <summary>
    /// Gets the recorder or picker mode it starts in (never <see cref="RecorderOrPickerMode.None"/>).
    /// </summary>
    RecorderOrPickerMode StartupRecorderPickerMode { get; }

    /// <summary>
    /// Gets a value indicating whether only root elements are picked.
    /// </summary>
    bool RootElementOnly { get; }

    /// <summary>
    /// Gets the UI culture that replaces the system one, if any.
    /// </summary>
    CultureInfo? UiCultureOverride { get; }

    /// <summary>
    /// Gets the names of the script's variables.
    /// </summary>
    IReadOnlyList<string> ScriptVariableNames { get; }

    /// <summary>
    /// Gets a value indicating whether the XPath nodes are given in reverse order.
    /// </summary>
    bool ReverseXPathNodes { get; }
}
