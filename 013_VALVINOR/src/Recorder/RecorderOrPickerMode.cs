namespace VALVINOR.Recorder;

/// <summary>
/// Which recorder or element picker a property opens.
/// </summary>
public enum RecorderOrPickerMode
{
    None,
    Web
}
