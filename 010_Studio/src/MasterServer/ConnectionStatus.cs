namespace BR.Master.Enum;

/// <summary>
/// The Studio's connection to the Master server. Fail is Disconnected under the name the main window's menu item
/// reads: not connected, at start, after a failed attempt and after a disconnect.
/// </summary>
public enum ConnectionStatus
{
    Disconnected,
    Connecting,
    Connected,
    Fail = Disconnected
}
