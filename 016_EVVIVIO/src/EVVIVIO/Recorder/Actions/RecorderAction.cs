namespace EVVIVIO.Recorder.Actions;

/// <summary>
/// One action that the recorder captured; the recorder program derives the concrete actions.
/// </summary>
public class RecorderAction
{
}
