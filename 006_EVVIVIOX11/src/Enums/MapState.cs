namespace EVVIVIO.X11.Enums;

/// <summary>
/// The map_state of a window (X.h).
/// </summary>
public enum MapState
{
}
