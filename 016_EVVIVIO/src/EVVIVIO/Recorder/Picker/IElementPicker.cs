namespace EVVIVIO.Recorder.Picker;

/// <summary>
/// An element picker for one <see cref="VALVINOR.Recorder.RecorderOrPickerMode"/>. The program that
/// registers the pickers gives them their members.
/// </summary>
public interface IElementPicker
{
}
