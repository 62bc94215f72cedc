namespace EVVIVIO.Recorder;

/// <summary>
/// What the recorder application starts as.
/// </summary>
public enum AppRunMode
{
    Picker,
    Recorder
}
