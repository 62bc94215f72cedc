using VALVINOR.Recorder;

namespace EVVIVIO.Recorder.Picker;

/// <summary>
/// Creates the element picker registered for a picker mode.
/// </summary>
public interface IElementPickerFactory
{
    /// <summary>
    /// Gets the modes that have a registered picker.
    /// </summary>
    IEnumerable<RecorderOrPickerMode> GetRegisteredModes();

    /// <summary>
    /// Creates the picker registered for <paramref name="pickerMode"/>.
    /// </summary>
    /// <exception cref="NotSupportedException">No picker is registered for the mode.</exception>
    IElementPicker Create(RecorderOrPickerMode pickerMode);
}
