using VALVINOR.Recorder;

namespace EVVIVIO.Recorder.Picker;

/// <summary>
/// Element picker factory registration.
/// </summary>
/// <param name="PickerMode">The picker mode.</param>
/// <param name="Factory">The factory.</param>
public sealed record ElementPickerRegistration(RecorderOrPickerMode PickerMode, IAbstractFactory<IElementPicker> Factory);
